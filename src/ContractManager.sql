-- ContractManagerLib 的数据库：各文件的 SQL 用到的表与存储过程
CREATE TABLE Contract_ContractCatalog (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Code varchar(50),
    Name nvarchar(100),
    ParentID int,
    LayerID int,
    OrderID int,
    AncestorID varchar(500),
    AncestorName nvarchar(1000),
    ContractIDRule varchar(100),
    Remark nvarchar(500)
)
GO
CREATE TABLE Contract_ContractInfo (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ContractID varchar(100),
    ContractName nvarchar(200),
    CustomerID int,
    SupplierID int,
    DepartmentID int,
    CatalogID int,
    PayDirection int,
    SquareTypeID int,
    ContractStatus int,
    Fund money,
    SignDate datetime,
    BeginDate datetime,
    EndDate datetime,
    DealUserID int,
    Content nvarchar(max),
    Remark nvarchar(500),
    PartyCName nvarchar(100),
    ServiceType int,
    FloorArea decimal(18,2),
    BuildingArea decimal(18,2),
    ServicesArea decimal(18,2),
    ApproveDate datetime,
    YearFund money,
    FileID varchar(50),
    BusinessType int,
    DeliverDate datetime,
    ChargeFund money,
    Number int,
    ContractPeriod nvarchar(50),
    SupportArea decimal(18,2),
    ProjectAddress nvarchar(200),
    StreetCommunity nvarchar(100),
    ArchiveContractCount int,
    CellNum varchar(50),
    RelateID int,
    PlanFund money,
    FactFund money,
    discountFund money,
    InvoicedAmount money,
    IsSquare int
)
GO
CREATE TABLE Contract_ContractChanging (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ContractID int,
    PreContractStatus int,
    ContractStatus int,
    ChangingReason nvarchar(200),
    Reason nvarchar(500),
    OperatorDate datetime,
    DealUserID int,
    Remark nvarchar(500),
    CustomerID int,
    PayDirection int,
    SquareTypeID int,
    DepartmentID int,
    CatalogID int,
    SupplierID int
)
GO
CREATE TABLE Contract_ContractSquarePlan (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ContractID int,
    SquareKind int,
    SquareTypeID int,
    SquareRate decimal(18,4),
    SquareFund money,
    SquareDate datetime,
    DealUserID int,
    Remark nvarchar(500),
    RemindAdvanceDays int,
    Installment int,
    FactFund money,
    discountFund money,
    InvoicedAmount money,
    IsSquare int,
    CustomerID int,
    PayDirection int,
    ContractStatus int,
    DepartmentID int,
    CatalogID int,
    SupplierID int
)
GO
CREATE TABLE Contract_ContractSquareFact (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ContractID int,
    SquarePlanID int,
    SquareKind int,
    SquareTypeID int,
    SquareFund money,
    SquareDate datetime,
    BillNo varchar(50),
    BillDate datetime,
    DealUserID int,
    Remark nvarchar(500),
    discountFund money,
    ReceivedBank int,
    InvoicedAmount money,
    CustomerID int,
    PayDirection int,
    ContractStatus int,
    DepartmentID int,
    CatalogID int,
    SupplierID int
)
GO
CREATE TABLE Contract_ContractDepositOut (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ContractID int,
    DepositKind int,
    TransferBank int,
    TransferAmounts money,
    HandlerUserID int,
    SumRebackAmounts money,
    Status int,
    IsCheck int
)
GO
CREATE TABLE Contract_ContractDepositBack (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ContractID int,
    ContractDepositOutID int,
    RebackBank int,
    RebackAmounts money,
    CashierUserID int,
    ChargeUserID int,
    IsCheck int
)
GO
CREATE TABLE OA_Contract_Template (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100),
    Content nvarchar(max),
    ContractCategoryID int,
    CreateUserID int,
    UpdateUserID int,
    UpdateTime datetime
)
GO
CREATE TABLE Wygl_Tenement_CustomerInfo (
    ID int PRIMARY KEY,
    CustomerName nvarchar(100)
)
GO
CREATE TABLE CRM_PurveyCompany (
    ID int PRIMARY KEY,
    CompanyName nvarchar(100)
)
GO
CREATE TABLE System_ParamValue (
    ParamTypeID varchar(20),
    ParamValue varchar(20),
    ParamValueName nvarchar(100)
)
GO
CREATE TABLE System_Department (
    DepartmentID int PRIMARY KEY,
    DepartmentName nvarchar(100),
    FixedPersons int,
    FormatType varchar(20)
)
GO
CREATE TABLE System_Users (
    UserID int PRIMARY KEY,
    UserName nvarchar(50)
)
GO
-- 目录中最大的合同编号，目录没有合同则没有行
CREATE PROCEDURE Contract_GetMaxContractID
    @ContractCatalogId varchar(100)
AS
SELECT TOP 1 ContractID FROM Contract_ContractInfo WHERE CatalogID = @ContractCatalogId ORDER BY ContractID DESC
GO
-- 合同模板分页：第一个结果集为该页的模板，第二个为模板总数
CREATE PROCEDURE OA_Contract_Template_Query
    @PageIndex int = 1,
    @PageSize int = 10
AS
SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY ID) AS RowNumber, ID, Name, Content, ContractCategoryID, CreateUserID, UpdateUserID, UpdateTime FROM OA_Contract_Template) t
WHERE RowNumber > (@PageIndex - 1) * @PageSize AND RowNumber <= @PageIndex * @PageSize
SELECT COUNT(*) FROM OA_Contract_Template
GO

/*
 * Records contract status changes in Contract_ContractChanging and keeps
 * Contract_ContractInfo.ContractStatus in step with them. The session constructor registers the
 * parts of a paged query with the PaginationQuery base: a key select of a.ID, a data select, the
 * joins, a where clause and a descending ID order. SetWhereSql extends that where clause with the
 * grid's search conditions. InsertData and UpdateData take one '§'-separated string of values
 * bound as @p0, @p1 and so on, and each runs a transaction that writes the change row and the
 * contract's status together.
 */
using System;
using COSystemLib;
using COSystemLib.Base;

namespace ContractManagerLib
{
    /// <summary>
    /// 合同变更
    /// </summary>
    public class ContractChanging : COSystemLib.PaginationQuery
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="SessionID"></param>
        public ContractChanging(string SessionID)
        {
            // The key is built from the session ID, so each session gets its own buffer key.
            this.DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");

            this.DefineSelectKeySql(this.GetSelectKeySql());
            this.DefineSelectDataSql(this.GetSelectDataSql());
            this.DefineFromAndJoinSql(this.GetFromAndJoinSql());
            this.DefineWhereSql(this.GetWhereSql());
            this.DefineOrderSql(this.GetOrderSql());
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public ContractChanging()
        {
           
        }
        /// <summary>
        /// 获取查询索引ID sql,必须只能包含ID，以便以此为基础进行数据库连接
        /// </summary>
        /// <returns></returns>
        private string GetSelectKeySql()
        {
            return
                "select a.ID\r\n";
        }

        /// <summary>
        /// 获取查询所有关联数据的sql
        /// </summary>
        /// <returns>SQL字符相</returns>
        private string GetSelectDataSql()
        {
            // CustomerName concatenates the tenement customer's name and the supplier company name
            // through ISNULL, so whichever one the row links to shows up. The c, d and e columns
            // are names looked up in System_ParamValue under fixed ParamTypeID values.
            return
                "select a.*,isnull(b.CustomerName,'') + isnull( i.CompanyName,'') CustomerName ,c.ParamValueName PayDirectionName,d.ParamValueName SquareTypeIDName,e.ParamValueName ContractStatusName, g.UserName,f.departmentname,h.name ancestorname \r\n";
        }
        /// <summary>
        /// 获取from and join sql
        /// </summary>
        /// <returns>SQL字符相</returns>
        private string GetFromAndJoinSql()
        {
            // Every join is a LEFT JOIN, so a change row with no matching customer, department,
            // user, catalog or supplier still appears, with NULL in those names.
            return
               "from Contract_ContractChanging a\r\nleft join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID\r\nleft join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection\r\nleft join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID\r\nleft join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus\r\nleft join System_department f on f.departmentid = a.departmentid\r\nleft join System_Users g on g.UserID = a.DealUserID\r\nleft join Contract_ContractCatalog h on h.ID = a.CatalogID\r\nleft join CRM_PurveyCompany i on i.ID = a.supplierid\r\n";
        }
        /// <summary>
        /// 获取默认的where sql
        /// </summary>
        /// <returns>SQL字符相</returns>
        private string GetWhereSql()
        {
            // The 1 = 1 gives a valid where clause that appended conditions can extend.
            return
                "where 1 = 1 ";
        }
        /// <summary>
        /// 取得Order Sql
        /// </summary>
        /// <returns></returns>
        private string GetOrderSql()
        {
            return "order by a.ID desc";

        }
        /// <summary>
        /// 设置查询条件
        /// </summary>
        /// <param name="BindCondition">查询条件</param>
        public override void SetWhereSql(string BindCondition)
        {

            System.Collections.Hashtable htSearchFields;
            // WhereSql is extended rather than replaced, so each call adds its conditions on top
            // of those already defined.
            WhereSql += GetStandardWhereSql(BindCondition, out htSearchFields);//查询出DataGrid的所有查询控件
            this.DefineWhereSql(WhereSql);

        }
        /// <summary>
        /// 新增数据
        /// </summary>
        /// <param name="ParamValue"></param>
        /// <param name="UserID">登陆用户</param>
        /// <returns></returns>
        public string InsertData(string ParamValue, string  UserID)
        {
            string Result = "";
            string StrSql = string.Empty;
            string paramNames = "";

            // Fields must follow the insert column order below: ContractID, PreContractStatus,
            // ContractStatus, ChangingReason, Reason, OperatorDate, DealUserID and Remark.
            string[] ParamValueArr = ParamValue.Split('§');

            for (int i = 0; i < ParamValueArr.Length; i++)
            {
                // Eight fields give "@p0,@p1,...,@p7,", and the trailing comma is trimmed after
                // the loop. Any other field count makes the VALUES list disagree with the eight
                // columns.
                paramNames = paramNames + "@p" + i + ",";
            }


            paramNames = paramNames.TrimEnd(',');



            // @p2, the new ContractStatus, is also written to the contract whose ID is @p0. If
            // either statement sets @@error, the transaction is rolled back and the batch returns.
            StrSql = StrSql + " begin tran  \r\n" +
                             " insert into Contract_ContractChanging (ContractID, PreContractStatus,ContractStatus ,ChangingReason , Reason ,OperatorDate,DealUserID ,Remark  )  " +
                             " values (" + paramNames + ")\r\n " +
                             " if ( @@error != 0 ) \r\n begin rollback return end \r\n" +
                             " update Contract_ContractInfo set ContractStatus = @p2 where ID = @p0\r\n " +
                             " if ( @@error != 0 ) \r\n begin rollback return end \r\n" +
                             " commit tran ";




            ReturnCode rc = DataSource.Execute(StrSql, ParamValueHelper.ToParameterList(ParamValueArr));

            // A negative code is raised as an exception carrying rc.Summary; otherwise an empty
            // string is returned.
            if (rc.Code < 0)
            {

                throw new Exception(rc.Summary);
            }


            return Result;
        }

        //修改数据
        public string UpdateData(string ParamValue, string RowID)
        {
            string Result = "";

            string StrSql = string.Empty;

            
       
            // Uses the same field layout as InsertData. RowID picks the change row, while @p0
            // picks the contract whose status is updated.
            string[] ParamValueArr = ParamValue.Split('§');

           


            // Both statements share one transaction, with the same rollback on @@error as in
            // InsertData.
            StrSql = StrSql + " begin tran  \r\n" +
                             " update Contract_ContractChanging set  ContractStatus = @p2, "
                                                                    + "ChangingReason = @p3, "
                                                                    + "Reason = @p4, "
                                                                    + "OperatorDate = @p5, "
                                                                    + "DealUserID = @p6, "
                                                                    + "Remark = @p7 "
                                                                    + "from Contract_ContractChanging " 
                                                                    + " where ID = '" + (RowID ?? "").Replace("'", "''") + "'\r\n " 
                             + " if ( @@error != 0 ) \r\n begin rollback return end \r\n" 
                             + " update Contract_ContractInfo set ContractStatus = @p2 where ID = @p0\r\n "
                             + " if ( @@error != 0 ) \r\n begin rollback return end \r\n" 
                             + " commit tran ";



            ReturnCode rc = DataSource.Execute(StrSql, ParamValueHelper.ToParameterList(ParamValueArr));

            // A negative code is raised as an exception with rc.Summary.
            if (rc.Code < 0)
            {

                throw new Exception(rc.Summary);
            }

            return Result;
        }

    }
}

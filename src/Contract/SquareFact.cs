//合同---概算实施类

using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;

namespace ContractManagerLib
{
    /// <summary>
    /// 合同---概算实施类
    /// </summary>
	public class ContractSquareFact:COSystemLib.PaginationQuery
	{
        #region 构造方法 +ContractSquareFact(string SessionID)
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="SessionID">SessionID</param>
		public ContractSquareFact(string SessionID)
		{
            // The buffer key is built from the session ID, so each session gets its own key; the
            // calls after it register the key query, column list, from/join clause, starting where
            // clause and order clause with the PaginationQuery base.
            base.DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");

            base.DefineSelectKeySql(this.GetSelectKeySql());
            base.DefineSelectDataSql(this.GetSelectDataSql());
            base.DefineFromAndJoinSql(this.GetFromAndJoinSql());
            base.DefineWhereSql(this.GetWhereSql());
            base.DefineOrderSql(this.GetOrderSql());
		}
        /// <summary>
        /// Defines no key or SQL fragments; InsertData and UpdateData build their own SQL and don't
        /// need them.
        /// </summary>
        public ContractSquareFact()
        {
        }
        #endregion

        #region GetSelectKeySql
        private string GetSelectKeySql()
        {
            string mySql = "select a.ID\r\n";

            return mySql;
        }
        #endregion


        #region GetSelectDataSql
        private string GetSelectDataSql()
        {
            // CustomerName joins the tenant customer name and the supplier company name through
            // isnull, so a row with only one of them shows that one, and a row with neither shows
            // an empty string.
            string mySql = "select a.*,isnull(b.CustomerName,'') + isnull( i.CompanyName,'') CustomerName ,c.ParamValueName PayDirectionName,d.ParamValueName SquareTypeIDName,e.ParamValueName ContractStatusName,"
                        + " g.UserName,f.departmentname,h.name ancestorname \r\n";
            return mySql;
        }
        #endregion

        #region GetFromAndJoinSql
        private string GetFromAndJoinSql()
        {
            // Every join is a left join, so a fact row with no matching customer, supplier, user,
            // department, catalog or parameter value still appears with nulls; the three
            // System_ParamValue joins pick names by fixed ParamTypeID codes.
            string mySql = "from Contract_ContractSquareFact a\r\n"
                        + "left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID\r\n"
                        + "left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection\r\n"
                        + "left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID\r\n"
                        + "left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus\r\n"
                        + "left join System_department f on f.departmentid = a.departmentid\r\n"
                        + "left join System_Users g on g.UserID = a.DealUserID\r\n"
                        + "left join Contract_ContractCatalog h on h.ID = a.CatalogID\r\n"
                        + "left join CRM_PurveyCompany i on i.ID = a.supplierid\r\n"
                        ;

            return mySql;
        }
        #endregion

        #region GetWhereSql
        private string GetWhereSql()
        {
            // 1 = 1 gives SetWhereSql a clause it can append "and ..." conditions to.
            string mySql = "where 1 = 1 ";

            return mySql;
        }
        #endregion

        #region GetOrderSql

        private string GetOrderSql()
        {
            string mySql = "order by a.ID desc";

            return mySql;
        }
        #endregion

        #region SetWhereSql
        /// <summary>
        /// SetWhereSql
        /// </summary>
        /// <param name="BindCondition"></param>
        public override void SetWhereSql(string BindCondition)
        {
            Hashtable htSearchFields;
            // Conditions are added to the existing WhereSql, so each call adds to the filter
            // rather than replacing it.
            this.WhereSql += PaginationQuery.GetStandardWhereSql(BindCondition, out htSearchFields);
            base.DefineWhereSql(this.WhereSql);
        }
        #endregion


        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="ParamValue"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public string InsertData(string ParamValue,string UserID)
        {
            string errmsg = "";
            string mySql = String.Empty;

            string paramNames = "";
            // Values are positional: index i becomes @p{i} and fills the i-th column of the
            // insert, so 0 is ContractID, 1 SquarePlanID, 4 SquareFund, 7 BillDate, 10
            // discountFund and 12 InvoicedAmount; the batch reads 0, 1, 4, 10 and 12 again.
            string[] ParamValueArr = ParamValue.Split(new char[]{'§'});
            for(int i = 0 ; i < ParamValueArr.Length ; i++)
            {
                // For BillDate (index 7), a value that is two single quotes once spaces are
                // removed, such as "' '", is written as SQL null instead of @p7; the value still
                // stays in the array passed on.
                if (i ==  7 && ParamValueArr[i].Replace(" ","") == "''")
                    paramNames += "null,";
                else
                    paramNames = paramNames  + "@p" + i + ",";
            }
            paramNames = paramNames.TrimEnd(new char[]{','});

            // One batch inside a transaction: insert the fact, add SquareFund and discountFund to
            // the contract, reset the contract's IsSquare, do the same for the plan against its
            // SquareFund, then add InvoicedAmount to both. After each step a nonzero @@error rolls
            // back and returns. IsSquare is set after the totals change, so it sees the new sums:
            // with Fund 1000, FactFund 700 and a 300 fact, 1000 >= 1000 gives 1.
            mySql = mySql + " begin tran  \r\ninsert into Contract_ContractSquareFact (ContractID, SquarePlanID,SquareKind ,SquareTypeID , SquareFund ,SquareDate ,BillNo,BillDate,DealUserID ,Remark,discountFund,ReceivedBank,InvoicedAmount  )  values ("
    + paramNames
    + ")\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set FactFund = isnull(FactFund,0.00) + @p4,discountFund=isnull(discountFund,0.00)+@p10 where ID = @p0"
    + "\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set IsSquare = case when (FactFund+discountFund) >= Fund then  1 else  0 end  where ID = @p0"
    + "\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractSquarePlan  set FactFund = isnull(FactFund,0.00) + @p4,discountFund=isnull(discountFund,0.00)+@p10 where ID =  @p1"
    + "\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractSquarePlan  set IsSquare = case when (FactFund+discountFund) >= SquareFund then  1 else  0 end  where ID =  @p1"
    + "\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set InvoicedAmount = isnull(InvoicedAmount,0.00) + @p12 where ID = @p0"
    + "\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractSquarePlan  set InvoicedAmount = isnull(InvoicedAmount,0.00) + @p12 where ID =  @p1"
    + "\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n commit tran ";
      
            ReturnCode rc = COSystemLib.DataSource.Execute(mySql, ParamValueHelper.ToParameterList(ParamValueArr));
            // A negative Code is raised as an exception carrying the Summary; on success the empty
            // errmsg is returned.
            if (rc.Code < 0)
            {
                throw new Exception(rc.Summary);
            }
            return errmsg;
        }


        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="ParamValue"></param>
        /// <param name="RowID"></param>
        /// <returns></returns>
        public string UpdateData(string ParamValue, string RowID)
        {            
            string errmsg = "";
            string mySql = String.Empty;

            // Same positional layout as InsertData; @p0 is not written to the fact row and only
            // picks the contract to adjust. Index 7 is read directly, so fewer than eight values
            // throw before any SQL runs, and a BillDate of two quotes becomes null as on insert.
            string[] ParamValueArr = ParamValue.Split(new char[] { '§' });

            // The original amounts and plan ID are read before the transaction so the totals can
            // be reversed. The contract gets the difference: FactFund 900 with the fact changed
            // from 300 to 500 becomes 900 - 300 + 500 = 1100. The old plan loses all three
            // original amounts and the new plan @p1 gains the new ones, which also covers moving
            // the fact to another plan; IsSquare is then reset for both plans.
            mySql = mySql + " declare @orgSquareFund money,@orgdiscountFund money,@orgInvoicedAmount money,@orgSquarePlanID int select @orgSquareFund = isnull(SquareFund,0.00), @orgdiscountFund=isnull(discountFund,0.00), @orgInvoicedAmount=isnull(InvoicedAmount,0.00), @orgSquarePlanID=SquarePlanID from Contract_ContractSquareFact where ID = @RowID" +
"\r\n begin tran  \r\n update Contract_ContractSquareFact set " +
@" SquarePlanID = @p1" +
@", SquareKind = @p2" +
@", SquareTypeID = @p3" +
@", SquareFund = @p4" +
@", SquareDate = @p5" +
@", BillNo = @p6" +
@", BillDate = " + ((ParamValueArr[7].Replace(" ","") == "''")?" null ":"@p7") +
@", DealUserID = @p8" +
@", Remark = @p9" +
@", discountFund = @p10" +
@", ReceivedBank = @p11" +
@", InvoicedAmount = @p12" +
@" from Contract_ContractSquareFact  where ID = @RowID" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set FactFund = isnull(FactFund,0.00) -@orgSquareFund + @p4,discountFund=isnull(discountFund,0.00)-@orgdiscountFund+@p10 where ID = @p0" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set IsSquare = case when (FactFund+discountFund) >= Fund then  1 else  0 end  where ID = @p0" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractSquarePlan set FactFund = isnull(FactFund,0.00) -@orgSquareFund,discountFund=isnull(discountFund,0.00)-@orgdiscountFund,InvoicedAmount = isnull(InvoicedAmount,0.00) -@orgInvoicedAmount where ID = @orgSquarePlanID" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractSquarePlan set FactFund = isnull(FactFund,0.00) + @p4,discountFund=isnull(discountFund,0.00)+@p10 where ID = @p1" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractSquarePlan  set IsSquare = case when (FactFund+discountFund) >= SquareFund then  1 else  0 end  where ID in (@p1, @orgSquarePlanID)" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set InvoicedAmount = isnull(InvoicedAmount,0.00) -@orgInvoicedAmount + @p12 where ID = @p0" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractSquarePlan  set InvoicedAmount = isnull(InvoicedAmount,0.00) + @p12 where ID =  @p1" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n commit tran ";

            ParameterList lst = ParamValueHelper.ToParameterList(ParamValueArr);
            // RowID is bound as a varchar parameter and identifies both the fact row to change and
            // the row the original amounts are read from.
            lst.addParameter("@RowID", SqlDbType.VarChar, 100, RowID);
            ReturnCode rc = COSystemLib.DataSource.Execute(mySql, lst);
            if (rc.Code < 0)
            {
                throw new Exception(rc.Summary);
            }
            return errmsg;
        }

	}
}

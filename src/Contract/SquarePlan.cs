//合同---概算计划类

using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;

namespace ContractManagerLib
{
    /// <summary>
    /// 合同---概算计划类 
    /// </summary>
	public class ContractSquarePlan:COSystemLib.PaginationQuery
	{
        #region 构造方法 +ContractSquarePlan(string SessionID)
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="SessionID">SessionID</param>
		public ContractSquarePlan(string SessionID)
		{
            // Same setup as the fact class but over Contract_ContractSquarePlan: the session-based
            // buffer key and the SQL fragments of the paged query are registered with the base.
            base.DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");

            base.DefineSelectKeySql(this.GetSelectKeySql());
            base.DefineSelectDataSql(this.GetSelectDataSql());
            base.DefineFromAndJoinSql(this.GetFromAndJoinSql());
            base.DefineWhereSql(this.GetWhereSql());
            base.DefineOrderSql(this.GetOrderSql());
		}
        /// <summary>
        /// Defines no SQL fragments; the insert, update and existence check build their own SQL.
        /// </summary>
        public ContractSquarePlan()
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
            // CustomerName combines the tenant customer and supplier names, each blank when
            // missing.
            string mySql = "select a.*,isnull(b.CustomerName,'') + isnull( i.CompanyName,'') CustomerName ,c.ParamValueName PayDirectionName,d.ParamValueName SquareTypeIDName,e.ParamValueName ContractStatusName,"
                        + " g.UserName,f.departmentname,h.name ancestorname \r\n";
            return mySql;
        }
        #endregion

        #region GetFromAndJoinSql
        private string GetFromAndJoinSql()
        {
            // Left joins keep plan rows that lack a customer, supplier, user, department, catalog
            // or parameter name; the parameter names come from fixed ParamTypeID codes.
            string mySql = "from Contract_ContractSquarePlan a\r\n"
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
            // Each call appends to the current WhereSql, so repeated calls narrow the filter
            // further.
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
            // Values are positional: index i becomes @p{i} and fills the i-th insert column, so 0
            // is ContractID, 1 SquareKind, 2 SquareTypeID, 3 SquareRate, 4 SquareFund and 9
            // Installment; unlike the fact insert, no value is turned into null.
            string[] ParamValueArr = ParamValue.Split(new char[]{'§'});
            for(int i = 0 ; i < ParamValueArr.Length ; i++)
            {
                paramNames = paramNames  + "@p" + i + ",";
            }
            paramNames = paramNames.TrimEnd(new char[]{','});

            // Inserts the plan and adds its SquareFund to the contract's PlanFund in one
            // transaction, rolling back on any @@error; PlanFund 2000 with a 500 plan becomes
            // 2500, and a null PlanFund counts as 0.
            mySql = mySql + " begin tran  \r\ninsert into Contract_ContractSquarePlan (ContractID, SquareKind ,SquareTypeID ,SquareRate, SquareFund ,SquareDate ,DealUserID ,Remark ,RemindAdvanceDays,Installment )  values ("
    + paramNames
    + ")\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set PlanFund = isnull(PlanFund,0.00) + @p4 where ID = @p0"
    + "\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n commit tran ";

            ReturnCode rc = COSystemLib.DataSource.Execute(mySql, ParamValueHelper.ToParameterList(ParamValueArr));
            // A negative Code becomes an exception with the Summary; a successful call returns an
            // empty string.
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

            // Same positional layout as InsertData; @p0 is not written to the plan and only
            // selects the contract whose PlanFund is adjusted.
            string[] ParamValueArr = ParamValue.Split(new char[] { '§' });

            // The original SquareFund is read before the transaction so PlanFund moves by the
            // difference: with PlanFund 2500 and a plan changed from 500 to 800, 2500 - 500 + 800
            // = 2800.
            mySql = mySql + " declare @orgSquareFund money select @orgSquareFund = isnull(SquareFund,0.00) from Contract_ContractSquarePlan where ID = @RowID" +
"\r\n begin tran  \r\nupdate Contract_ContractSquarePlan set " +
@" SquareTypeID = @p2" +
@",SquareKind = @p1" +
@", SquareRate = @p3" +
@", SquareFund = @p4" +
@", SquareDate = @p5" +
@", DealUserID = @p6" +
@", Remark = @p7" +
@", RemindAdvanceDays = @p8" +
@", Installment = @p9" +
@" from Contract_ContractSquarePlan  where ID = @RowID" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n update Contract_ContractInfo set PlanFund = isnull(PlanFund,0.00) -@orgSquareFund + @p4 where ID = @p0" +
"\r\n if ( @@error != 0 ) \r\n begin rollback return end \r\n commit tran ";

            ParameterList lst = ParamValueHelper.ToParameterList(ParamValueArr);
            // RowID names the plan row to change and the row the original amount is read from.
            lst.addParameter("@RowID", SqlDbType.VarChar, 100, RowID);
            ReturnCode rc = COSystemLib.DataSource.Execute(mySql, lst);
            if (rc.Code < 0)
            {
                throw new Exception(rc.Summary);
            }
            return errmsg;
        }

        public bool ExistSquareFact(string ids)
        {
            string[] idArr = ids.Split(',');
            string paramNames = "";
            for (int i = 0; i < idArr.Length; i++)
            {
                paramNames = paramNames + "@p" + i + ",";
            }
            string Sql = "select 1 from Contract_ContractSquareFact where SquarePlanID in(" + paramNames.TrimEnd(',') + ") ";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, ParamValueHelper.ToParameterList(idArr), dt);
            return dt.Rows.Count >=1 ;
        }
	}
}

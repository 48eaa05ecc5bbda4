/*
 * Reads and writes contract template rows in OA_Contract_Template, and offers two lookups: one on
 * System_Department and one on Contract_ContractCatalog. InsertData and UpdateData build SQL text
 * from a Hashtable. Each key is used as a column name, each value as a quoted string with single
 * quotes doubled, and the caller's user ID is stamped on the row. Query passes its filters to a
 * stored procedure that returns one page of rows plus a total count. Each method makes a single
 * DataSource call and shares no state with the others.
 */
using System;
using COSystemLib.Base;
using System.Collections;
using COSystemLib;
using System.Data;
using System.Data.SqlClient;

namespace ContractManagerLib
{
    public class ContractTemplate:PaginationQuery
    {
        public ReturnCode InsertData(Hashtable ht,long UserID)
        {
            string Fieldstr = "";
            string valuesstr = "";
            // Keys and values are appended in the same pass, so the column list and value list
            // stay aligned even though Hashtable order is not fixed; for example Name = O'Hara
            // adds "Name," and "'O''Hara',".
            foreach (DictionaryEntry de in ht)
            {
                Fieldstr = Fieldstr + de.Key.ToString() + ",";
                valuesstr = valuesstr + "'" + de.Value.ToString().Replace("'", "''") + "',";
            }
            // Each loop entry already ends in a comma, so the audit columns close both lists; an
            // empty Hashtable inserts only CreateUserID and UpdateUserID.
            Fieldstr = Fieldstr + "CreateUserID,UpdateUserID";
            valuesstr = valuesstr + UserID + "," + UserID;
            string Sql = "insert into OA_Contract_Template (" + Fieldstr + ") values (" + valuesstr + ")";
           
            ReturnCode rc = DataSource.Execute(Sql,null);
            return rc;
        }
        public DataTable Query(Hashtable ht, out int totalCount)
        {
            ParameterList pl = PublicFuction.Hashtable2PlNoTrans(ht);
            DataSet ds = new DataSet();
            DataSource.RunProc("OA_Contract_Template_Query",pl,ds);
            // The procedure must return two result sets: the page rows in table 0 and the total
            // row count in the first cell of table 1.
            totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            return ds.Tables[0];
        }

        public ReturnCode UpdateData(System.Collections.Hashtable ht, long UserID, long RowID)
        {
            string Fieldstr = string.Empty;
            foreach (DictionaryEntry de in ht)
            {
                Fieldstr = Fieldstr + de.Key.ToString() + "='" + de.Value.ToString().Replace("'", "''") + "',";
            }
            Fieldstr = Fieldstr + " UpdateUserID=" + UserID + ",";
            // UpdateTime takes the application server's clock, written as text in the current
            // culture's date format.
            Fieldstr = Fieldstr + " UpdateTime='" + System.DateTime.Now + "'";
            string Sql = "update OA_Contract_Template set " + Fieldstr + " where id=" + RowID; 

            ReturnCode rc = DataSource.Execute(Sql,null);
            return rc;
        }
        /// <summary>
        /// 物理删除合同模板
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Delete(int id)
        {
            string Sql = "delete OA_Contract_Template where id=" + id;
            ReturnCode rc = DataSource.Execute(Sql,null);
            return rc;
        }
        /// <summary>
        /// 查询 拟制依据
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryAll(string Condition)
        {
            // Condition is appended after "where 1=1", so a caller passes it starting with "and";
            // an empty string returns every row. NOLOCK reads without shared locks, so uncommitted
            // rows can appear.
            string Sql = "select * from OA_Contract_Template  WITH (NOLOCK) where 1=1 " + Condition;
            DataSet ds = new DataSet();
            DataSource.Query(Sql, ds);
            return ds.Tables[0];
        }

        public DataTable GetDepartMentColumnValue(string DepartmentID)
        {
            string Sql = "select * from System_Department WITH (NOLOCK) where DepartmentID = @DepartmentID";
            ParameterList lst = new ParameterList();
            lst.addParameter("@DepartmentID", SqlDbType.VarChar, 100, DepartmentID);
            DataTable dt = new DataTable();
            DataSource.Query(Sql, lst, dt);
            return dt;
        }
        /// <summary>
        /// 查询二级合同类型
        /// </summary>
        /// <param name="ParentID"></param>
        /// <returns></returns>
        public DataTable ContractCatalogQuery(string ParentID)
        {
            // HasChild is 1 when at least one template has a ContractCategoryID equal to the
            // catalog row's ID, otherwise 0, so it reflects templates rather than sub-catalogs.
            string Sql = "select *,case when Exists(Select Top 1 1 From OA_Contract_Template B WITH(NOLOCK) Where B.ContractCategoryID=A.ID) then 1 else 0 end as HasChild " 
                + "  from Contract_ContractCatalog A where ParentID=@ParentID";
            ParameterList lst = new ParameterList();
            lst.addParameter("@ParentID", SqlDbType.VarChar, 100, ParentID);
            DataTable dt= new DataTable();
            DataSource.Query(Sql,lst,dt);
            return dt;
        }
    }
}

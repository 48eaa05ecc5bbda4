/*
 * Reads and writes deposit payout records in Contract_ContractDepositOut;
 * ContractDepositBack.Check maintains their SumRebackAmounts and Status. Query lists them with
 * display names for deposit kind, bank and handler, plus a status text, and appends a caller's
 * condition string after the where clause. Insert and Update turn a Hashtable of column names and
 * values into one SQL statement, storing empty values as NULL. Check sets the approval flag but
 * refuses to unapprove a payout that still has repayment rows.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using System.Web.UI.WebControls;
using System.Text;
using System.Collections;

namespace ContractManagerLib
{
    public class ContractDepositOut:COSystemLib.BusinessBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ContractDepositOut()
            : base("Contract_ContractDepositOut")
        {
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // StatusName maps the Status values that ContractDepositBack.Check writes: NULL or 0
            // reads 未回收, 1 reads 部分回收 and 2 reads 全部回收. Any other value gives NULL.
            string Sql = "select a.*,b.ContractID ContractInfoID,b.fund,e.ParamValueName AS DepositKindName, f.ParamValueName BankName,g.UserName,CASE WHEN ISNULL(A.STATUS,0) = 0 THEN '未回收' " +
                         " WHEN ISNULL(A.STATUS,0) = 1 THEN '部分回收' " +
                         " WHEN ISNULL(A.STATUS,0) = 2 THEN '全部回收' END AS StatusName \r\n"
                       + " from Contract_ContractDepositOut a \r\n"
                       + " left join Contract_ContractInfo b on b.ID = a.ContractID \r\n"
                       + " left join System_ParamValue e on e.ParamTypeID='101025' and  e.ParamValue = a.DepositKind \r\n"
                       + " left join System_ParamValue f on f.ParamTypeID='29' and  f.ParamValue = a.TransferBank \r\n"
                       + " left join System_Users g on g.UserID = a.HandlerUserID \r\n"
                       + " where 1=1 \n";

            // Condition goes in as raw SQL after "where 1=1", so it must begin with AND or a
            // similar connective.
            if (!string.IsNullOrEmpty(Condition))
            {
                Sql += Condition;
            }

            Sql += " order by a.ID desc \n";

            DataTable dt = new DataTable();

            DataSource.Query(Sql, null, dt);

            return dt;
        }

        /// <summary>
        /// 插入保证金划出
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public ReturnCode Insert(Hashtable ht,string ID)
        {
            StringBuilder str = new StringBuilder();
            StringBuilder str1 = new StringBuilder();
            
            string Sql = "Begin Transaction \nInsert Into Contract_ContractDepositOut \n(";

            IDictionaryEnumerator ide = ht.GetEnumerator();

            // Keys become bracketed column names and values become quoted literals in the same
            // pass, which keeps the two lists aligned. A value of exactly "" is written as NULL.
            while (ide.MoveNext())
            {
                str.Append("["+ PublicFuction.CStrToSqlStr(ide.Key.ToString()) +"],");
                if (!ide.Value.ToString().Equals(""))
                    str1.Append("'" + PublicFuction.CStrToSqlStr(ide.Value.ToString()) + "',");
                else
                    str1.Append( "NULL,");
            }

            // With no entries, the batch only opens and commits a transaction, and no row is
            // inserted.
            if (!str.ToString().Equals(""))
            {
                Sql += str.ToString().Substring(0, str.ToString().Length - 1) + "\n)Values(\n" + str1.ToString().Substring(0, str1.ToString().Length - 1) + ")\n";
            }

            Sql += "Commit Transaction";

            ReturnCode rc = DataSource.Execute(Sql, null);

            return rc;

        }

        public ReturnCode Update(Hashtable ht,string ID)
        {
            StringBuilder str = new StringBuilder();

            string Sql = "Begin Transaction \nUpdate Contract_ContractDepositOut Set ";

            IDictionaryEnumerator ide = ht.GetEnumerator();

            while(ide.MoveNext())
            {
                str.Append("\n [" + ide.Key.ToString()+ "]=");

                // Blank or whitespace-only values become NULL. Quotes are doubled in values, but
                // keys go in as given.
                if (!ide.Value.ToString().Trim().Equals(""))
                {
                    str.Append("'" + ide.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    str.Append("Null,");
                }
            }

            // With no entries, no UPDATE statement is emitted.
            if (!str.ToString().Equals(""))
            {
                Sql += str.ToString().Substring(0, str.ToString().Length - 1) + " \n Where ID='" + (ID ?? "").Replace("'", "''") + "' \n";
            }

            Sql += "Commit Transaction";

            ReturnCode rc = DataSource.Execute(Sql, null);

            return rc;
        }
        /// <summary>
        /// Repayment rows are looked up before anything is written.
        /// </summary>
        public ReturnCode Check(string RowID, string IsCheck)
        {
            string Sql = "SELECT * FROM Contract_ContractDepositBack WHERE ContractDepositOutID='" + (RowID ?? "").Replace("'", "''") + "'";
            DataTable dt = new DataTable();

            ReturnCode rc = new ReturnCode();
            DataSource.Query(Sql, null, dt);
            // When IsCheck is "0" and any repayment exists, a ReturnCode with Code -1 and a
            // message is returned, and the flag stays as it was. Approving, or any other IsCheck
            // value, skips this guard.
            if (dt.Rows.Count > 0 && IsCheck == "0")
            {
                rc.Code = -1;
                rc.Summary = "该保证金存在收回明细，请先删除，再进行反审核！";
                return rc;
            }

            Sql = "Update Contract_ContractDepositOut Set IsCheck = '" + (IsCheck ?? "").Replace("'", "''") + "' Where ID= '" + (RowID ?? "").Replace("'", "''") + "'";

            rc = DataSource.Execute(Sql, null);
            return rc;
        }
        /// <summary>
        /// 删除保证金划出
        /// </summary>
        /// <param name="RowID"></param>
        /// <returns></returns>
        public ReturnCode Delete(string RowID)
        {
            string Sql = "delete FROM Contract_ContractDepositOut WHERE ID='" + (RowID ?? "").Replace("'", "''") + "'";

            ReturnCode rc = DataSource.Execute(Sql, null);
            return rc;
        }
    }
}

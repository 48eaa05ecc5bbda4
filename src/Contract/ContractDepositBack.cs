/*
 * Reads and writes deposit repayment records in Contract_ContractDepositBack, each tied to a
 * payout row through ContractDepositOutID. Insert and Update build their SQL from a Hashtable
 * whose keys are column names and whose values become quoted literals, with empty values stored as
 * NULL. Check moves amounts between the two tables: approving a repayment adds its amount to the
 * payout's SumRebackAmounts and sets its Status, and unapproving takes it back off.
 * ContractDepositOut.Check reads these rows when deciding whether a payout may be unapproved.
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
    public class ContractDepositBack : COSystemLib.BusinessBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ContractDepositBack()
            : base("Contract_ContractDepositBack")
        {
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // Joins the contract, the bank name from System_ParamValue and the cashier and charge
            // users. Every join is a LEFT JOIN, so records without matches still appear.
            string Sql = "select a.*,b.ContractID ContractInfoID,b.fund, f.ParamValueName BankName,g.UserName AS CashierUserName ,k.UserName AS ChargeUserName  from Contract_ContractDepositBack a \r\n"
                       + " left join Contract_ContractInfo b on b.ID = a.ContractID \r\n"
                       + " left join System_ParamValue f on f.ParamTypeID='29' and  f.ParamValue = a.RebackBank \r\n"
                       + " left join System_Users g on g.UserID = a.CashierUserID \r\n"
                       + " left join System_Users k on k.UserID = a.ChargeUserID \r\n"
                       + " where 1=1 \n";

            // Condition is appended verbatim after "where 1=1", so it must start with a connective
            // such as AND and must handle its own quoting.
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
        /// 插入收回记录
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public ReturnCode Insert(Hashtable ht,string ID)
        {
            StringBuilder str = new StringBuilder();
            StringBuilder str1 = new StringBuilder();
            
            string Sql = "Begin Transaction \nInsert Into Contract_ContractDepositBack \n(";

            IDictionaryEnumerator ide = ht.GetEnumerator();

            // Column and value lists are filled in the same pass, so they stay aligned whatever
            // order the Hashtable enumerates in. Only a value equal to "" becomes NULL.
            while (ide.MoveNext())
            {
                str.Append("["+ PublicFuction.CStrToSqlStr(ide.Key.ToString()) +"],");
                if (!ide.Value.ToString().Equals(""))
                    str1.Append("'" + PublicFuction.CStrToSqlStr(ide.Value.ToString()) + "',");
                else
                    str1.Append( "NULL,");
            }

            // The trailing comma of each list is cut off. With an empty Hashtable the batch only
            // opens and commits a transaction, so nothing is inserted.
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

            string Sql = "Begin Transaction \nUpdate Contract_ContractDepositBack Set ";

            IDictionaryEnumerator ide = ht.GetEnumerator();

            while(ide.MoveNext())
            {
                str.Append("\n [" + ide.Key.ToString()+ "]=");

                // Unlike Insert, a value that is blank after trimming becomes NULL. Quotes are
                // doubled in values, but keys go into the brackets as given.
                if (!ide.Value.ToString().Trim().Equals(""))
                {
                    str.Append("'" + ide.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    str.Append("Null,");
                }
            }

            // An empty Hashtable emits no UPDATE. Otherwise the last comma is dropped and the row
            // is chosen by ID.
            if (!str.ToString().Equals(""))
            {
                Sql += str.ToString().Substring(0, str.ToString().Length - 1) + " \n Where ID='" + (ID ?? "").Replace("'", "''") + "' \n";
            }

            Sql += "Commit Transaction";

            ReturnCode rc = DataSource.Execute(Sql, null);

            return rc;
        }
        /// <summary>
        /// IsCheck is stored first. Then "1" adds this repayment to its payout, and any other value
        /// subtracts it, all inside one transaction.
        /// </summary>
        public ReturnCode Check(string RowID, string IsCheck)
        {
            string Sql = "BEGIN TRAN \n";
            //更新审核状态
            Sql += " Update Contract_ContractDepositBack Set IsCheck = '" + (IsCheck ?? "").Replace("'", "''") + "' Where ID= '" + (RowID ?? "").Replace("'", "''") + "' \n";

            //执行回收审核
            if (IsCheck == "1")
            {
                // Both SET expressions read the row's old SumRebackAmounts, so Status compares
                // against the new total. With TransferAmounts 1000, a previous total of 600 and a
                // repayment of 400, the total becomes 1000 and Status is 2. A total below
                // TransferAmounts gives Status 1.
                Sql += " UPDATE Contract_ContractDepositOut SET SumRebackAmounts= ISNULL(SumRebackAmounts,0) + ISNULL(A.RebackAmounts,0), \n" +
                       " Status =(CASE WHEN TransferAmounts= ISNULL(SumRebackAmounts,0) + ISNULL(A.RebackAmounts,0) THEN 2 ELSE 1 END) \n" +
                       " FROM Contract_ContractDepositBack A \n" +
                       " WHERE A.ContractDepositOutID = Contract_ContractDepositOut.ID AND A.ID= '" + (RowID ?? "").Replace("'", "''") + "'\n";

            }

            //执行反审核
            else
            {
                // Reversing the same example brings the total back to 600 with Status 1. Status
                // returns to 0 only when the total reaches zero.
                Sql += " UPDATE Contract_ContractDepositOut SET SumRebackAmounts= ISNULL(SumRebackAmounts,0) - ISNULL(A.RebackAmounts,0), \n" +
                       " Status =(CASE WHEN  (ISNULL(SumRebackAmounts,0) - ISNULL(A.RebackAmounts,0))=0 THEN 0 ELSE 1 END) \n" +
                       " FROM Contract_ContractDepositBack A \n" +
                       " WHERE A.ContractDepositOutID = Contract_ContractDepositOut.ID AND A.ID= '" + (RowID ?? "").Replace("'", "''") + "'\n";
            }

            Sql += " COMMIT TRAN \n";

            ReturnCode rc = DataSource.Execute(Sql, null);

            return rc;
        }
        /// <summary>
        /// 删除保证金收回记录
        /// </summary>
        /// <param name="RowID"></param>
        /// <returns></returns>
        public ReturnCode Delete(string RowID)
        {
            // Only the repayment row is removed; payout totals change only through Check.
            string Sql = "delete FROM Contract_ContractDepositBack WHERE ID='" + (RowID ?? "").Replace("'", "''") + "'";

            ReturnCode rc = DataSource.Execute(Sql, null);
            return rc;
        }
    }
}

/*
 * Shared test helpers that seed lookup rows and add catalogs, contracts, plans and settlements
 * through the library classes. The data goes in as the §-separated literal strings a page would
 * send. Rows are read back through DataSource, and any negative return code fails the test.
 * Parallel runs are switched off for the assembly, which LastID relies on, since it takes a
 * table's max(ID) as the row just inserted.
 */
using System;
using System.Data;
using COSystemLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContractManagerLib.Tests
{
    /// <summary>
    /// 测试共用：直接读写数据库
    /// </summary>
    static class Db
    {
        /// <summary>
        /// Runs once, on first use of Db. It inserts the customer, user, department and
        /// parameter-value rows whose names (业主甲, 张三, 物业部, 收款 …) the tests expect in joined
        /// results.
        /// </summary>
        static Db()
        {
            Run("insert into Wygl_Tenement_CustomerInfo (ID, CustomerName) values (1, '业主甲')\n"
                + "insert into System_Users (UserID, UserName) values (1, '张三')\n"
                + "insert into System_Department (DepartmentID, DepartmentName, FixedPersons, FormatType) values (1, '物业部', 5, '1')\n"
                + "insert into System_ParamValue (ParamTypeID, ParamValue, ParamValueName) values ('10101501', '1', '收款'), ('10101502', '1', '执行中'), "
                + "('10101502', '2', '已终止'), ('30350002', '1', '按月'), ('101025', '1', '履约保证金'), ('29', '1', '工商银行')");
        }

        /// <summary>
        /// 合同的 34 个值，如页面所传
        /// </summary>
        public static string ContractValues(string ContractID, string Name, string CatalogID, string Fund)
        {
            // Joins thirty-four literals with §. ContractID and CatalogID are spliced in
            // unchanged, so callers pass them already quoted or as null. Name gets its quotes
            // here, and Fund fills both the 10th and the 23rd positions.
            return ContractID + "§'" + Name + "'§1§null§1§" + CatalogID + "§1§1§1§" + Fund
                + "§'2026-01-01'§'2026-01-01'§'2026-12-31'§1§'内容'§'备注'§'甲方'§1§100.5§200§300§'2026-01-02'§" + Fund
                + "§'F1'§1§'2026-01-03'§0§1§'一年'§10§'地址'§'街道'§2§'C1'";
        }

        /// <summary>
        /// 添加合同，返回其 ID
        /// </summary>
        public static string AddContract(string ContractID, string Name, string CatalogID, string Fund)
        {
            new ContractInfo().InsertData(ContractValues(ContractID, Name, CatalogID, Fund), "1");
            return LastID("Contract_ContractInfo");
        }

        /// <summary>
        /// 添加合同目录，返回其 ID
        /// </summary>
        public static string AddCatalog(string Name, string ParentID, string ContractIDRule)
        {
            new ContractCatalog().add(null, Name, ParentID, "1", ContractIDRule, null);
            return LastID("Contract_ContractCatalog");
        }

        /// <summary>
        /// 添加结算计划，返回其 ID
        /// </summary>
        public static string AddPlan(string ContractID, string SquareFund, string Installment)
        {
            new ContractSquarePlan().InsertData(ContractID + "§1§1§0.5§" + SquareFund + "§'2026-03-01'§1§'计划'§7§" + Installment, "1");
            return LastID("Contract_ContractSquarePlan");
        }

        /// <summary>
        /// 添加实际结算，返回其 ID
        /// </summary>
        public static string AddFact(string ContractID, string PlanID, string SquareFund, string discountFund, string InvoicedAmount)
        {
            // SquareFund is the 5th value, discountFund the 11th and InvoicedAmount the 13th of
            // thirteen.
            new ContractSquareFact().InsertData(ContractID + "§" + PlanID + "§1§1§" + SquareFund + "§'2026-03-05'§'B1'§''§1§''§" + discountFund + "§1§" + InvoicedAmount, "1");
            return LastID("Contract_ContractSquareFact");
        }
        /// <summary>
        /// 查询行
        /// </summary>
        public static DataTable Rows(string sql)
        {
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            // A failing query stops the test with the database's message instead of yielding an
            // empty table.
            Assert.True(rc.Code >= 0, rc.Message);
            return dt;
        }

        /// <summary>
        /// 一行中各列的值，以 | 相连，浮点数不舍入；不给列名则为第一行的所有列
        /// </summary>
        public static string Text(DataRow dr, params string[] columns)
        {
            string text = "";
            for (int i = 0; i < (columns.Length > 0 ? columns.Length : dr.Table.Columns.Count); i++)
            {
                object value = columns.Length > 0 ? dr[columns[i]] : dr[i];
                // Doubles use the round-trip format, so a computed 349.4 that is off in its last
                // bits would show every digit. DBNull prints as an empty string, as in the "||" of
                // a null CatalogID.
                text += (i > 0 ? "|" : "") + (value is double ? ((double)value).ToString("R") : Convert.ToString(value));
            }
            return text;
        }

        /// <summary>
        /// 查询的第一行，以 | 相连
        /// </summary>
        public static string Text(string sql)
        {
            // Throws if the query returns no row.
            return Text(Rows(sql).Rows[0]);
        }

        /// <summary>
        /// 第一行第一列
        /// </summary>
        public static object Value(string sql)
        {
            return Rows(sql).Rows[0][0];
        }

        /// <summary>
        /// 表中最后插入的 ID
        /// </summary>
        public static string LastID(string table)
        {
            // On an empty table max(ID) is DBNull, which gives an empty string.
            return Value("select max(ID) from " + table).ToString();
        }

        /// <summary>
        /// 执行，并断言成功
        /// </summary>
        public static void Run(string sql)
        {
            ReturnCode rc = DataSource.Execute(sql, null);
            Assert.True(rc.Code >= 0, rc.Message);
        }
    }
}

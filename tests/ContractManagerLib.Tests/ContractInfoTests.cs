/*
 * Tests ContractInfo with rows added through the Db helpers as the same §-separated literals a
 * page sends. They cover paged listing with names joined in from the seeded rows, numbering from a
 * catalog's ContractIDRule on insert and update, plan and settlement sums, and number lookups.
 * Conditions are SQL fragments that start with " and " and call the contract table a.
 */
using System;
using System.Data;
using Xunit;

namespace ContractManagerLib.Tests
{
    public class ContractInfoTests
    {
        ContractInfo info = new ContractInfo();

        [Fact]
        public void QueryPagesThroughContractsWithJoinedNames()
        {
            string catalog = Db.AddCatalog("分页目录", null, null);
            string a = Db.AddContract("'P1'", "分页合同A", catalog, "100");
            string b = Db.AddContract("'P2'", "分页合同B", catalog, "100");
            string c = Db.AddContract("'P3'", "分页合同C", catalog, "100");

            ContractInfo list = new ContractInfo("S7");
            // The % makes the name a pattern that matches all three contracts, and the blank
            // ContractID pair is expected to add no condition, as the total of 3 shows.
            list.SetWhereSql("a.ContractName=分页合同%&a.ContractID= ");
            int total;
            // Newest first: page 1 of size 2 holds c then b, page 2 holds only a, and total counts
            // all three on either call.
            DataTable page = list.Query(1, 2, out total);
            Assert.Equal(3, total);
            Assert.Equal(c + "|" + b, Db.Text(page.Rows[0], "ID") + "|" + Db.Text(page.Rows[1], "ID"));
            Assert.Equal("业主甲|收款|执行中|张三|物业部|分页目录", Db.Text(page.Rows[0], "CustomerName", "PayDirectionName", "ContractStatusName", "UserName", "departmentname", "ancestorname"));
            page = list.Query(2, 2, out total);
            Assert.Equal(a, Db.Text(page.Rows[0], "ID"));
            Assert.Equal(1, page.Rows.Count);
        }

        [Fact]
        public void InsertDataStoresTheGivenNumber()
        {
            // The quoted number has no rule brackets, so it is stored as given; the "null" catalog
            // shows as an empty column.
            string id = Db.AddContract("'GIVEN-8'", "给定编号合同", "null", "1234.5");

            DataRow dr = info.queryContractInfo(" and a.ID = " + id).Rows[0];
            Assert.Equal("GIVEN-8|给定编号合同||1234.5|甲方|地址|C1", Db.Text(dr, "ContractID", "ContractName", "CatalogID", "Fund", "PartyCName", "ProjectAddress", "CellNum"));
        }

        [Fact]
        public void InsertDataNumbersByTheCatalogRule()
        {
            string year = DateTime.Now.Year.ToString();
            string yearly = Db.AddCatalog("年号目录", null, "HT[Year][Number]{4}");
            string plain = Db.AddCatalog("序号目录", null, "HT[Number]{4}");
            string suffix = Db.AddCatalog("后缀目录", null, "HT[Number]{3}-WY");
            string[] numbers = new string[7];
            string[] rules = { "'HT[Year][Number]{4}'", "'HT[Year][Number]{4}'", "'HT[Number]{4}'", "'HT[Number]{4}'", "'7788'", "'HT[Number]{3}-WY'", "'HT[Number]{3}-WY'" };
            string[] catalogs = { yearly, yearly, plain, plain, plain, suffix, suffix };
            for (int i = 0; i < 7; i++)
            {
                // The third argument is expected in RelateID, giving 90 to 96.
                info.InsertData(Db.ContractValues(rules[i], "规则合同", catalogs[i], "10"), "1", "9" + i);
                numbers[i] = Db.Text(Db.Rows("select ContractID, RelateID from Contract_ContractInfo where ID = " + Db.LastID("Contract_ContractInfo")).Rows[0], "ContractID", "RelateID");
            }

            // [Year] becomes the current year and {n} a zero-padded counter of n digits, counted
            // separately in each catalog here. Text after the counter stays, so HT[Number]{3}-WY
            // gives HT001-WY, and a plain '7788' is kept as written.
            Assert.Equal(new string[] { "HT" + year + "0001|90", "HT" + year + "0002|91", "HT0001|92", "HT0002|93", "7788|94", "HT001-WY|95", "HT002-WY|96" }, numbers);
        }

        [Fact]
        public void UpdateDataChangesTheRowAndRenumbers()
        {
            string catalog = Db.AddCatalog("改号目录", null, "HT[Number]{4}");
            info.InsertData(Db.ContractValues("'HT[Number]{4}'", "改前合同", catalog, "10"), "1", "0");
            string first = Db.LastID("Contract_ContractInfo");
            info.InsertData(Db.ContractValues("'HT[Number]{4}'", "另一合同", catalog, "10"), "1", "0");
            string second = Db.LastID("Contract_ContractInfo");

            // Updating with the rule again is expected to draw the next number, HT0003, rather
            // than keep HT0001; a literal number then replaces it, and the other row is unchanged.
            info.UpdateData(Db.ContractValues("'HT[Number]{4}'", "改后合同", catalog, "88"), first);
            Assert.Equal("HT0003|改后合同|88", Db.Text(info.queryContractInfo(" and a.ID = " + first).Rows[0], "ContractID", "ContractName", "Fund"));
            info.UpdateData(Db.ContractValues("'手写号'", "改后合同", catalog, "99"), first);
            Assert.Equal("手写号|99", Db.Text(info.queryContractInfo(" and a.ID = " + first).Rows[0], "ContractID", "Fund"));
            Assert.Equal("HT0002|另一合同|10", Db.Text(info.queryContractInfo(" and a.ID = " + second).Rows[0], "ContractID", "ContractName", "Fund"));
        }

        [Fact]
        public void QueryContractInfoFindsByCondition()
        {
            string id = Db.AddContract("'Q-11'", "条件合同十一", "null", "500");

            DataTable dt = info.queryContractInfo(" and a.ContractName = '条件合同十一'");
            Assert.Equal(1, dt.Rows.Count);
            // 按月 and 执行中 come from the parameter values seeded in Db.
            Assert.Equal(id + "|Q-11|业主甲|收款|按月|执行中|张三|物业部", Db.Text(dt.Rows[0], "ID", "ContractID", "CustomerName", "PayDirectionName", "SquareTypeIDName", "ContractStatusName", "UserName", "departmentname"));
        }

        /// <summary>
        /// 合同 1000：计划一 600 结算 200.20 折让 50.40（部分结算），计划二 400 结算 450.40（超付 50.40）
        /// </summary>
        static string ContractWithPlans()
        {
            string id = Db.AddContract("'PLAN'", "计划合同", "null", "1000");
            string first = Db.AddPlan(id, "600", "1");
            string second = Db.AddPlan(id, "400", "2");
            Db.AddFact(id, first, "200.20", "50.40", "0");
            Db.AddFact(id, second, "450.40", "0", "0");
            return id;
        }

        [Fact]
        public void QueryWithPlanGivesARowPerPlanAndSettlement()
        {
            string id = ContractWithPlans();

            DataTable dt = info.QueryWithPlan(" and a.ID = " + id);
            Assert.Equal(2, dt.Rows.Count);
            // One row per plan, plan one first. RemainFund is plan minus settled minus discount:
            // 600 - 200.2 - 50.4 = 349.4, and 400 - 450.4 - 0 = -50.4.
            Assert.Equal("600|200.2|349.4|200.2|50.4", Db.Text(dt.Rows[0], "squareFund", "SubFactFund", "RemainFund", "squareFactFund", "FactDiscountFund"));
            Assert.Equal("400|450.4|-50.4|450.4|0", Db.Text(dt.Rows[1], "squareFund", "SubFactFund", "RemainFund", "squareFactFund", "FactDiscountFund"));
        }

        [Fact]
        public void SumFundTotalsTheFunds()
        {
            string id = ContractWithPlans();

            // Settled 200.2 + 450.4 = 650.6 and planned 600 + 400 = 1000; the debt of 349.4 is
            // plan one's remainder alone, so plan two's negative remainder does not offset it.
            Assert.Equal("1000|650.6|1000|50.4|349.4|50.4", Db.Text(info.SumFund(" and a.ID = " + id).Rows[0], "sumFund", "sumFactFund", "sumPlanFund", "sumdiscountFund", "sumdebtFund", "sumremindFund"));
        }

        [Fact]
        public void GetRemindDataGivesDebtAndOverpaid()
        {
            string id = ContractWithPlans();

            DataTable dt = info.getRemindData(" and a.ID = " + id);
            Assert.Equal(1, dt.Rows.Count);
            // The ContractID column here holds the row ID, not the contract number.
            Assert.Equal(id + "|349.4|50.4", Db.Text(dt.Rows[0], "ContractID", "debtFund", "remindFund"));
        }

        [Fact]
        public void GetMaxContractIDGivesGreatestNumberOrToday()
        {
            string catalog = Db.AddCatalog("最大号目录", null, null);
            Db.AddContract("'M0002'", "最大号合同", catalog, "1");
            Db.AddContract("'M0001'", "最大号合同", catalog, "1");

            // The greatest number wins although M0002 was added first; a catalog with no contracts
            // gives today's date as yyyyMMdd.
            Assert.Equal("M0002", info.GetMaxContractID(long.Parse(catalog)));
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), info.GetMaxContractID(999999));
        }

        [Fact]
        public void ExistsContractIDOnlyForAnotherRow()
        {
            string id = Db.AddContract("'DUP-16'", "重号合同", "null", "1");

            // The contract's own row is excluded, 0 excludes none, and the match ignores case.
            Assert.False(info.ExistsContractID("DUP-16", long.Parse(id)));
            Assert.True(info.ExistsContractID("DUP-16", 0));
            Assert.True(info.ExistsContractID("dup-16", 0));
            Assert.False(info.ExistsContractID("NONE-16", 0));
        }
    }
}

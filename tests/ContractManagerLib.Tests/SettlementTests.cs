/*
 * Tests contract changes, settlement plans and actual settlements. It checks how each write
 * changes the totals and flags on the parent contract and plan rows. Inserts and updates take one
 * §-separated string of SQL literals, plus an ID argument. Paged queries take a key in the
 * constructor, a filter passed to SetWhereSql, and Query(page, size, out total). The Contract and
 * Plan helpers read the tracked columns as one |-joined text, and empty segments are columns that
 * come back empty.
 */
using System;
using System.Data;
using Xunit;

namespace ContractManagerLib.Tests
{
    /// <summary>
    /// 合同变更、结算计划、实际结算
    /// </summary>
    public class SettlementTests
    {
        /// <summary>
        /// Columns: ContractStatus|PlanFund|FactFund|discountFund|InvoicedAmount|IsSquare. A
        /// contract with no plans or facts reads as "1|" followed by empty values.
        /// </summary>
        static string Contract(string id)
        {
            return Db.Text("select ContractStatus, PlanFund, FactFund, discountFund, InvoicedAmount, IsSquare from Contract_ContractInfo where ID = " + id);
        }

        static string Plan(string id)
        {
            return Db.Text("select SquareFund, FactFund, discountFund, InvoicedAmount, IsSquare from Contract_ContractSquarePlan where ID = " + id);
        }

        static string Change(string ContractID, string Status, string Reason)
        {
            // Text fields are wrapped in quotes and numbers are left bare, because they are placed
            // into SQL as they stand. Only the status and the reason change from one call to
            // another.
            return ContractID + "§1§" + Status + "§'原因'§'" + Reason + "'§'2026-02-01'§1§'备注'";
        }

        [Fact]
        public void ChangingQueryPagesThroughChanges()
        {
            string id = Db.AddContract("'CH17'", "变更合同", "null", "100");
            new ContractChanging().InsertData(Change(id, "2", "变更十七甲"), "1");
            new ContractChanging().InsertData(Change(id, "1", "变更十七乙"), "1");

            ContractChanging list = new ContractChanging("S17");
            // Conditions are split by &, and the % ending matches both reasons, as the total of 2
            // shows.
            list.SetWhereSql("a.Reason=变更十七%&a.Remark=");
            int total;
            DataTable dt = list.Query(1, 10, out total);
            Assert.Equal(2, total);
            // The change inserted later comes first, and status 1 shows as 執行中.
            Assert.Equal("变更十七乙|执行中", Db.Text(dt.Rows[0], "Reason", "ContractStatusName"));
        }

        [Fact]
        public void ChangingInsertAndUpdateSetContractStatus()
        {
            string id = Db.AddContract("'CH18'", "变更合同", "null", "100");
            Assert.StartsWith("1|", Contract(id));

            new ContractChanging().InsertData(Change(id, "2", "终止"), "1");
            string change = Db.LastID("Contract_ContractChanging");
            // The change row stores the contract's previous status 1 next to the new status 2. The
            // contract itself then moves to 2.
            Assert.Equal(id + "|1|2|终止", Db.Text("select ContractID, PreContractStatus, ContractStatus, Reason from Contract_ContractChanging where ID = " + change));
            Assert.StartsWith("2|", Contract(id));

            // The update both rewrites the change row and sets the contract status back to 1.
            new ContractChanging().UpdateData(Change(id, "1", "恢复"), change);
            Assert.Equal("1|恢复", Db.Text("select ContractStatus, Reason from Contract_ContractChanging where ID = " + change));
            Assert.StartsWith("1|", Contract(id));
        }

        [Fact]
        public void PlanQueryPagesThroughPlans()
        {
            string id = Db.AddContract("'PL20'", "计划合同", "null", "100");
            Db.AddPlan(id, "30", "1");
            string second = Db.AddPlan(id, "70", "2");

            ContractSquarePlan list = new ContractSquarePlan("S20");
            list.SetWhereSql("a.ContractID=" + id);
            int total;
            // A page size of 1 still reports a total of 2. The single row returned is the plan
            // added later.
            DataTable dt = list.Query(1, 1, out total);
            Assert.Equal(2, total);
            Assert.Equal(second + "|70|按月", Db.Text(dt.Rows[0], "ID", "SquareFund", "SquareTypeIDName"));
        }

        [Fact]
        public void PlanInsertAndUpdateMovePlanFund()
        {
            string id = Db.AddContract("'PL21'", "计划合同", "null", "1000");
            string first = Db.AddPlan(id, "600", "1");
            // PlanFund grows with each plan: 600, then 600+400=1000.
            Assert.Equal("1|600||||", Contract(id));
            Db.AddPlan(id, "400", "2");
            Assert.Equal("1|1000||||", Contract(id));

            new ContractSquarePlan().UpdateData(id + "§1§1§0.7§700§'2026-04-01'§1§'改'§3§1", first);
            Assert.Equal("700||||", Plan(first));
            // Changing the first plan from 600 to 700 moves PlanFund by the difference, giving
            // 1100. That is allowed even though it is above the contract fund of 1000.
            Assert.Equal("1|1100||||", Contract(id));
        }

        [Fact]
        public void PlanInsertThrowsWhenItsBatchFailsAndRollsBack()
        {
            string id = Db.AddContract("'PL-ERR'", "计划合同", "null", "1000");

            // A quoted non-numeric amount makes the batch fail. InsertData throws, no plan row is
            // left, and the valid plan added next still brings PlanFund only to 600.
            Assert.Throws<Exception>(delegate { new ContractSquarePlan().InsertData(id + "§1§1§0.5§'六百'§'2026-03-01'§1§'金额非数字'§7§1", "1"); });
            Assert.Equal(0, Db.Rows("select * from Contract_ContractSquarePlan where ContractID = " + id).Rows.Count);
            Db.AddPlan(id, "600", "1");
            Assert.Equal("1|600||||", Contract(id));
        }

        [Fact]
        public void PlanExistSquareFact()
        {
            string id = Db.AddContract("'PL23'", "计划合同", "null", "1000");
            string settled = Db.AddPlan(id, "600", "1");
            string open = Db.AddPlan(id, "400", "2");
            Db.AddFact(id, settled, "100", "0", "0");

            // The IDs are comma-separated, and the result is true when any one of them has a
            // settlement.
            Assert.True(new ContractSquarePlan().ExistSquareFact(settled + "," + open));
            Assert.False(new ContractSquarePlan().ExistSquareFact(open));
        }

        [Fact]
        public void FactQueryPagesThroughSettlements()
        {
            string id = Db.AddContract("'FA24'", "结算合同", "null", "1000");
            string plan = Db.AddPlan(id, "1000", "1");
            Db.AddFact(id, plan, "100", "0", "0");
            string second = Db.AddFact(id, plan, "200", "0", "0");

            ContractSquareFact list = new ContractSquareFact("S24");
            list.SetWhereSql("a.SquarePlanID=" + plan + "&a.BillNo=B%");
            int total;
            DataTable dt = list.Query(1, 10, out total);
            Assert.Equal(2, total);
            // The settlement added later comes back first.
            Assert.Equal(second + "|200|张三", Db.Text(dt.Rows[0], "ID", "SquareFund", "UserName"));
        }

        [Fact]
        public void FactInsertAddsSumsAndSquaresOnReachingFund()
        {
            string id = Db.AddContract("'FA25'", "结算合同", "null", "500");
            string plan = Db.AddPlan(id, "500", "1");

            string first = Db.AddFact(id, plan, "300", "''", "300");
            Assert.Equal("1|500|300|0|300|0", Contract(id));
            Assert.Equal("500|300|0|300|0", Plan(plan));
            // The '' passed for the bill date reads back as NULL.
            Assert.Equal("NULL", Db.Text("select isnull(BillDate, 'NULL') from Contract_ContractSquareFact where ID = " + first));

            // This adds 150, a discount of 50 and 200 invoiced. FactFund becomes 450, discount 50
            // and invoiced 500. Since 450+50 reaches the plan's 500, IsSquare becomes 1 on both
            // the plan and the contract.
            new ContractSquareFact().InsertData(id + "§" + plan + "§1§1§150§'2026-03-06'§'B2'§'2026-03-07'§1§''§50§1§200", "1");
            Assert.Equal("1|500|450|50|500|1", Contract(id));
            Assert.Equal("500|450|50|500|1", Plan(plan));
            Assert.Equal("2026-03-07", Db.Text("select BillDate from Contract_ContractSquareFact where ID = " + Db.LastID("Contract_ContractSquareFact")));
        }

        [Fact]
        public void FactUpdateMovesSumsByTheDifference()
        {
            string id = Db.AddContract("'FA26'", "结算合同", "null", "500");
            string plan = Db.AddPlan(id, "500", "1");
            string fact = Db.AddFact(id, plan, "300", "0", "300");
            Db.AddFact(id, plan, "100", "0", "100");

            // The fact changes from 300/0/300 to 350/50/250, and the other fact of 100/0/100
            // stays. FactFund becomes 450, discount 50 and invoiced 350. Since 450+50 equals 500,
            // the plan is squared.
            new ContractSquareFact().UpdateData(id + "§" + plan + "§1§1§350§'2026-03-06'§'B3'§''§1§'改'§50§1§250", fact);
            Assert.Equal("1|500|450|50|350|1", Contract(id));
            Assert.Equal("500|450|50|350|1", Plan(plan));
            Assert.Equal("350|50|NULL|B3", Db.Text("select SquareFund, discountFund, isnull(BillDate, 'NULL'), BillNo from Contract_ContractSquareFact where ID = " + fact));

            // 改到另一个计划：原计划减去，新计划加上
            string other = Db.AddPlan(id, "350", "2");
            // The old plan keeps only the 100 fact and is no longer squared. The new plan gets
            // 350/50/250 and is squared against its fund of 350. The contract's sums stay the
            // same, and its PlanFund becomes 500+350=850.
            new ContractSquareFact().UpdateData(id + "§" + other + "§1§1§350§'2026-03-06'§'B3'§''§1§'改'§50§1§250", fact);
            Assert.Equal("1|850|450|50|350|1", Contract(id));
            Assert.Equal("500|100|0|100|0", Plan(plan));
            Assert.Equal("350|350|50|250|1", Plan(other));
        }
    }
}

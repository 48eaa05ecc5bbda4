/*
 * Tests deposit transfer-out records and the reclaim records that point at them, through
 * ContractDepositOut and ContractDepositBack. Each test makes its own contract with Db.AddContract
 * and adds records through AddOut and AddBack. It then reads the results back through Query or raw
 * SQL. A reclaim row needs an out ID. Checking or unchecking a reclaim changes the reclaimed sum
 * and the status on its parent out row.
 */
using System;
using System.Collections;
using System.Data;
using COSystemLib;
using Xunit;

namespace ContractManagerLib.Tests
{
    /// <summary>
    /// 保证金划出与收回
    /// </summary>
    public class DepositTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets fresh instances of
        /// these two.
        /// </summary>
        ContractDepositOut depositOut = new ContractDepositOut();
        ContractDepositBack depositBack = new ContractDepositBack();

        /// <summary>
        /// Reads the arguments as key, value, key, value. For example, Values("A","1","B","2")
        /// gives {A:1, B:2}. A repeated key keeps its last value. An odd count throws at pairs[i +
        /// 1].
        /// </summary>
        static Hashtable Values(params string[] pairs)
        {
            Hashtable ht = new Hashtable();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                ht[pairs[i]] = pairs[i + 1];
            }
            return ht;
        }

        /// <summary>
        /// Every out record is for 1000.30, and the shown assertions read that amount as 1000.3.
        /// The insert must return Code 1 before the newest ID is read.
        /// </summary>
        string AddOut(string ContractID)
        {
            Assert.Equal(1, depositOut.Insert(Values("ContractID", ContractID, "DepositKind", "1", "TransferBank", "1", "TransferAmounts", "1000.30", "HandlerUserID", "1"), "").Code);
            return Db.LastID("Contract_ContractDepositOut");
        }

        string AddBack(string ContractID, string OutID, string RebackAmounts)
        {
            // The insert result is not asserted, so a failed insert only shows up in later checks.
            // ChargeUserID is left blank here, which is why ChargeUserName reads empty later.
            depositBack.Insert(Values("ContractID", ContractID, "ContractDepositOutID", OutID, "RebackBank", "1", "RebackAmounts", RebackAmounts, "CashierUserID", "1", "ChargeUserID", ""), "");
            return Db.LastID("Contract_ContractDepositBack");
        }

        [Fact]
        public void DepositOutInsertUpdateQueryDelete()
        {
            string contract = Db.AddContract("'DO27'", "保证金合同", "null", "5000");
            string id = AddOut(contract);

            DataTable dt = depositOut.Query(" and a.ContractID = " + contract);
            // The amount 5000 comes from the contract's fund argument. The names are the lookups
            // for the "1" codes passed in AddOut, and a new record starts as 未回收.
            Assert.Equal(id + "|DO27|5000|履约保证金|工商银行|张三|未回收", Db.Text(dt.Rows[0], "ID", "ContractInfoID", "fund", "DepositKindName", "BankName", "UserName", "StatusName"));

            depositOut.Update(Values("TransferAmounts", "800", "TransferBank", " "), id);
            // The blank TransferBank is stored as NULL rather than as a space.
            Assert.Equal("800|NULL", Db.Text("select TransferAmounts, isnull(TransferBank, 'NULL') from Contract_ContractDepositOut where ID = " + id));

            Assert.Equal(1, depositOut.Delete(id).Code);
            Assert.Equal(0, depositOut.Query(" and a.ContractID = " + contract).Rows.Count);
        }

        [Fact]
        public void DepositOutCheckIsRefusedWhileDepositsBackExist()
        {
            string contract = Db.AddContract("'DO28'", "保证金合同", "null", "5000");
            string id = AddOut(contract);
            string back = AddBack(contract, id, "100");

            // The result is not asserted. The IsCheck read that follows confirms the check took
            // effect.
            depositOut.Check(id, "1");
            Assert.Equal("1", Db.Text("select IsCheck from Contract_ContractDepositOut where ID = " + id));
            // Unchecking fails with -1 while a reclaim row exists, and IsCheck stays 1.
            ReturnCode rc = depositOut.Check(id, "0");
            Assert.Equal(-1, rc.Code);
            Assert.Equal("该保证金存在收回明细，请先删除，再进行反审核！", rc.Summary);
            Assert.Equal("1", Db.Text("select IsCheck from Contract_ContractDepositOut where ID = " + id));

            depositBack.Delete(back);
            // Once the reclaim is deleted, the same uncheck succeeds.
            Assert.Equal(1, depositOut.Check(id, "0").Code);
            Assert.Equal("0", Db.Text("select IsCheck from Contract_ContractDepositOut where ID = " + id));
        }

        [Fact]
        public void DepositBackInsertUpdateQueryDelete()
        {
            string contract = Db.AddContract("'DB29'", "保证金合同", "null", "5000");
            string back = AddBack(contract, AddOut(contract), "300");

            DataRow dr = depositBack.Query(" and a.ContractID = " + contract).Rows[0];
            // The trailing "|" is the empty ChargeUserName that comes from the blank ChargeUserID.
            Assert.Equal(back + "|300|工商银行|张三|", Db.Text(dr, "ID", "RebackAmounts", "BankName", "CashierUserName", "ChargeUserName"));

            depositBack.Update(Values("ChargeUserID", "1", "CashierUserID", ""), back);
            dr = depositBack.Query(" and a.ContractID = " + contract).Rows[0];
            // Clearing the cashier and setting the charge user swaps which name is filled.
            Assert.Equal("|张三", Db.Text(dr, "CashierUserName", "ChargeUserName"));

            Assert.Equal(1, depositBack.Delete(back).Code);
            Assert.Equal(0, depositBack.Query(" and a.ContractID = " + contract).Rows.Count);
        }

        [Fact]
        public void DepositBackCheckMovesSumAndStatusOfDepositOut()
        {
            string contract = Db.AddContract("'DB30'", "保证金合同", "null", "5000");
            string id = AddOut(contract);
            string first = AddBack(contract, id, "300.10");
            string second = AddBack(contract, id, "700.20");
            // Each triple is a reclaim ID, a check flag and the expected
            // SumRebackAmounts|Status|StatusName. Checking 300.10 gives 300.1 and status 1. Adding
            // 700.20 gives 1000.3, which equals the out amount, so status becomes 2. Unchecking
            // the first leaves 700.2 and status 1. Unchecking the second leaves 0 and status 0.
            string[] steps = { first, "1", "300.1|1|部分回收", second, "1", "1000.3|2|全部回收", first, "0", "700.2|1|部分回收", second, "0", "0|0|未回收" };

            for (int i = 0; i < steps.Length; i += 3)
            {
                // Any positive code counts as success here, not only 1.
                Assert.True(depositBack.Check(steps[i], steps[i + 1]).Code > 0);
                Assert.Equal(steps[i + 2], Db.Text(depositOut.Query(" and a.ID = " + id).Rows[0], "SumRebackAmounts", "Status", "StatusName"));
            }
            // Confirms that the earlier uncheck of the first reclaim stayed saved in its row.
            Assert.Equal("0", Db.Text("select IsCheck from Contract_ContractDepositBack where ID = " + first));
        }
    }
}

/*
 * Tests ContractCatalog against a database that every test class shares. They cover adding at
 * three levels, partial updates, deleting a subtree with an alert written to the response,
 * ordering, filling list controls and Tree lookups. Each test adds its own named entries and
 * checks them by ID. Counts are compared with findAll rather than with fixed totals.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using Xunit;

namespace ContractManagerLib.Tests
{
    public class ContractCatalogTests
    {
        ContractCatalog catalog = new ContractCatalog();

        /// <summary>
        /// Every entry gets code "C"+Name and the same numbering rule and remark; the new ID is
        /// read back as the table's max(ID).
        /// </summary>
        string Add(string Name, string ParentID, string OrderID)
        {
            catalog.add("C" + Name, Name, ParentID, OrderID, "HT[Number]{4}", "备注");
            return Db.LastID("Contract_ContractCatalog");
        }

        [Fact]
        public void AddRootChildAndGrandchild()
        {
            string root = Add("根1", null, "1");
            string child = Add("子1", root, "1");
            string grandchild = Add("孙1", child, "1");
            // An empty string and "0" as parent are both expected to give a top-level entry, like
            // null; the last check of this test confirms it.
            Add("根2", "", "2");
            Add("根3", "0", "3");

            DataRow dr = catalog.findItem(root).Rows[0];
            // A root has layer 1, parent 0, an empty AncestorID and its own name as AncestorName;
            // deeper entries add the ancestor IDs and a ->-joined name path, as the next two
            // checks show.
            Assert.Equal("1|0||根1", dr["LayerID"] + "|" + dr["ParentID"] + "|" + dr["AncestorID"] + "|" + dr["AncestorName"]);
            dr = catalog.findItem(child).Rows[0];
            Assert.Equal("2|" + root + "||" + root + "||子1", dr["LayerID"] + "|" + dr["ParentID"] + "|" + dr["AncestorID"] + "|" + dr["AncestorName"]);
            dr = catalog.findItem(grandchild).Rows[0];
            Assert.Equal("3|" + child + "||" + root + "|" + child + "||子1->孙1", dr["LayerID"] + "|" + dr["ParentID"] + "|" + dr["AncestorID"] + "|" + dr["AncestorName"]);
            Assert.Equal("C孙1|HT[Number]{4}|备注", dr["Code"] + "|" + dr["ContractIDRule"] + "|" + dr["Remark"]);
            Assert.Equal(2, Db.Rows("select * from Contract_ContractCatalog where Name in ('根2','根3') and LayerID = 1 and ParentID = 0").Rows.Count);
        }

        [Fact]
        public void UpdateChangesOnlyThatRowAndKeepsNullColumns()
        {
            string first = Add("改前1", null, "5");
            string second = Add("不改1", null, "6");

            // Null arguments are expected to leave those columns untouched, and the return value
            // is the one row changed.
            Assert.Equal(1, catalog.update(null, "改后1", null, null, null, null, first));
            Assert.Equal(1, catalog.update("新代码", "改后1", null, "9", "HT[Year][Number]{3}", "新备注", first));

            DataRow dr = catalog.findItem(first).Rows[0];
            Assert.Equal("新代码|改后1|9|HT[Year][Number]{3}|新备注", dr["Code"] + "|" + dr["Name"] + "|" + dr["OrderID"] + "|" + dr["ContractIDRule"] + "|" + dr["Remark"]);
            // After all columns were set, another name-only update must keep the earlier code,
            // order, rule and remark.
            catalog.update(null, "再改1", null, null, null, null, first);
            dr = catalog.findItem(first).Rows[0];
            Assert.Equal("新代码|再改1|9|HT[Year][Number]{3}|新备注", dr["Code"] + "|" + dr["Name"] + "|" + dr["OrderID"] + "|" + dr["ContractIDRule"] + "|" + dr["Remark"]);
            dr = catalog.findItem(second).Rows[0];
            Assert.Equal("C不改1|不改1|6", dr["Code"] + "|" + dr["Name"] + "|" + dr["OrderID"]);
        }

        [Fact]
        public void DeleteRemovesEntryWithAllUnderItAndPopsMessage()
        {
            string root = Add("删根", null, "1");
            string child = Add("删子", root, "1");
            string grandchild = Add("删孙", child, "1");
            string sibling = Add("留兄", null, "2");
            StringWriter response = new StringWriter();
            // delete writes its result message as a script to the current response; a fake
            // HttpContext over a StringWriter captures it, and the finally block resets it so no
            // later test sees a context.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(response));
            try
            {
                Assert.True(catalog.delete(long.Parse(root)) > 0);
                Assert.Contains("<script>alert('处理成功!');</script>", response.ToString());
                // An unknown ID deletes nothing, returns 0 and writes a message starting with
                // 处理失败!.
                Assert.Equal(0, catalog.delete(999999));
                Assert.Contains("<script>alert('处理失败!", response.ToString());
            }
            finally
            {
                HttpContext.Current = null;
            }

            // Deleting the root must also remove its child and grandchild, but not the top-level
            // sibling.
            Assert.Equal(0, Db.Rows("select * from Contract_ContractCatalog where ID in (" + root + "," + child + "," + grandchild + ")").Rows.Count);
            Assert.Equal(1, catalog.findItem(sibling).Rows.Count);
        }

        [Fact]
        public void QueryAllFindAllFindItemAndGetLayer()
        {
            // Counted first because other tests leave rows in the same table.
            int before = catalog.findAll();
            string root = Add("查根", null, "2");
            string child = Add("查子", root, "1");

            Assert.Equal(before + 2, catalog.findAll());
            DataTable all = catalog.queryAll();
            Assert.Equal(before + 2, all.Rows.Count);
            for (int i = 1; i < all.Rows.Count; i++)
            {
                // queryAll must sort by LayerID, then OrderID. The key assumes OrderID stays below
                // 1000: layer 1, order 2 gives 1002, which comes before layer 2, order 1 at 2001.
                int previous = Convert.ToInt32(all.Rows[i - 1]["LayerID"]) * 1000 + Convert.ToInt32(all.Rows[i - 1]["OrderID"]);
                Assert.True(previous <= Convert.ToInt32(all.Rows[i]["LayerID"]) * 1000 + Convert.ToInt32(all.Rows[i]["OrderID"]));
            }
            Assert.Equal("查子", catalog.findItem(child).Rows[0]["Name"]);
            Assert.Equal(2, catalog.getLayer(child));
            // An unknown ID gives layer 0 and an empty table rather than an exception.
            Assert.Equal(0, catalog.getLayer("999999"));
            Assert.Equal(0, catalog.findItem("999999").Rows.Count);
        }

        [Fact]
        public void BandSelectListsTreeIndentedWithPleaseChooseOrGivenEntrySelected()
        {
            string root = Add("绑根", null, "1");
            string child = Add("绑子", root, "1");
            string grandchild = Add("绑孙", child, "1");
            string child2 = Add("绑子2", root, "2");

            DropDownList list = new DropDownList();
            catalog.BandSelect(list, null);
            int at = list.Items.IndexOf(list.Items.FindByValue(root));
            Assert.Equal("绑根", list.Items[at].Text);
            // Items come depth-first with two dashes per level below the root: 绑子, then 绑孙 with
            // four, and 绑子2 only after 绑子's whole subtree.
            Assert.Equal("--绑子|" + child, list.Items[at + 1].Text + "|" + list.Items[at + 1].Value);
            Assert.Equal("----绑孙|" + grandchild, list.Items[at + 2].Text + "|" + list.Items[at + 2].Value);
            Assert.Equal("--绑子2|" + child2, list.Items[at + 3].Text + "|" + list.Items[at + 3].Value);
            // One item per entry plus the ---请选择--- placeholder, valued 0, placed last and
            // selected when no ID is passed.
            Assert.Equal(catalog.findAll() + 1, list.Items.Count);
            Assert.Equal("---请选择---|0", list.SelectedItem.Text + "|" + list.SelectedValue);
            Assert.Equal(list.Items.Count - 1, list.SelectedIndex);

            list = new DropDownList();
            // With an ID the matching item is selected, and the placeholder is still appended
            // last.
            catalog.BandSelect(list, grandchild);
            Assert.Equal("----绑孙", list.SelectedItem.Text);
            Assert.Equal("---请选择---", list.Items[list.Items.Count - 1].Text);

            ListBox box = new ListBox();
            catalog.BandSelect(box, null);
            // A ListBox gets no placeholder.
            Assert.Equal(catalog.findAll(), box.Items.Count);
        }

        [Fact]
        public void TreeFindsEntryAndParent()
        {
            string root = Add("树根", null, "1");
            string child = Add("树子", root, "1");
            string grandchild = Add("树孙", child, "1");

            // Built from queryAll; a root has no parent, and an unknown ID gives null from both
            // lookups rather than throwing.
            Tree tree = new Tree(catalog.queryAll());
            Assert.Equal("树孙", tree.findById(int.Parse(grandchild)).Name);
            Assert.Equal("树子", tree.findParentById(int.Parse(grandchild)).Name);
            Assert.Equal(int.Parse(child), tree.findById(int.Parse(child)).ID);
            Assert.Null(tree.findParentById(int.Parse(root)));
            Assert.Null(tree.findById(999999));
            Assert.Null(tree.findParentById(999999));
        }
    }
}

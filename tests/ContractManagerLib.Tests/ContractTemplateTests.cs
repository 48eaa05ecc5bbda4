/*
 * Tests ContractTemplate on OA_Contract_Template: insert, update and delete with the acting user
 * recorded, paging, condition queries, a department lookup and the HasChild flag of
 * ContractCatalogQuery.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace ContractManagerLib.Tests
{
    public class ContractTemplateTests
    {
        ContractTemplate template = new ContractTemplate();

        string Add(string Name, string ContractCategoryID)
        {
            Hashtable ht = new Hashtable();
            ht["Name"] = Name;
            // The quote in Content checks that the text is stored unchanged. The user 7 passed to
            // InsertData is expected in both CreateUserID and UpdateUserID, with UpdateTime left
            // null.
            ht["Content"] = "正文'" + Name;
            ht["ContractCategoryID"] = ContractCategoryID;
            Assert.Equal(1, template.InsertData(ht, 7).Code);
            return Db.LastID("OA_Contract_Template");
        }

        [Fact]
        public void InsertUpdateAndDeleteTemplate()
        {
            string id = Add("模板31", "0");
            Assert.Equal("模板31|正文'模板31|7|7|NULL", Db.Text("select Name, Content, CreateUserID, UpdateUserID, isnull(UpdateTime, 'NULL') from OA_Contract_Template where ID = " + id));

            Hashtable ht = new Hashtable();
            ht["Name"] = "改31";
            // Only UpdateUserID and UpdateTime change; CreateUserID stays 7.
            Assert.Equal(1, template.UpdateData(ht, 8, long.Parse(id)).Code);
            Assert.Equal("改31|7|8|1", Db.Text("select Name, CreateUserID, UpdateUserID, case when UpdateTime is null then 0 else 1 end from OA_Contract_Template where ID = " + id));

            Assert.Equal(1, template.Delete(int.Parse(id)).Code);
            Assert.Equal(0, template.QueryAll(" and ID = " + id).Rows.Count);
        }

        [Fact]
        public void QueryGivesAPageAndTheTotal()
        {
            Add("模板32甲", "0");
            Add("模板32乙", "0");
            Hashtable ht = new Hashtable();
            ht["PageIndex"] = 1;
            ht["PageSize"] = 1;
            int total;
            Assert.Equal(1, template.Query(ht, out total).Rows.Count);
            Assert.Equal(template.QueryAll("").Rows.Count, total);

            // Pages of one row run oldest first, so with T templates in all, page T-1 is 模板32甲 and
            // page T is 模板32乙; PageIndex is also accepted as a string.
            ht["PageIndex"] = total - 1;
            Assert.Equal("模板32甲", Db.Text(template.Query(ht, out total).Rows[0], "Name"));
            ht["PageIndex"] = "" + total;
            Assert.Equal("模板32乙", Db.Text(template.Query(ht, out total).Rows[0], "Name"));
        }

        [Fact]
        public void QueryAllListsByCondition()
        {
            string id = Add("模板33", "33");

            DataTable dt = template.QueryAll(" and ContractCategoryID = 33");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(id + "|模板33", Db.Text(dt.Rows[0], "ID", "Name"));
        }

        [Fact]
        public void GetDepartMentColumnValueGivesTheRow()
        {
            // With no column names Text joins the whole row: ID, name, FixedPersons and FormatType
            // as seeded in Db; an unknown ID gives no rows.
            Assert.Equal("1|物业部|5|1", Db.Text(template.GetDepartMentColumnValue("1").Rows[0]));
            Assert.Equal(0, template.GetDepartMentColumnValue("999").Rows.Count);
        }

        [Fact]
        public void ContractCatalogQueryMarksSubCatalogsWithTemplates()
        {
            string root = Db.AddCatalog("模板目录", null, null);
            Db.AddCatalog("无模板", root, null);
            string named = Db.AddCatalog("有模板", root, null);
            Add("模板35", named);

            DataTable dt = template.ContractCatalogQuery(root);
            // Only the root's two subcatalogs are listed, and HasChild is 1 just for the one a
            // template points at.
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("无模板|0", Db.Text(dt.Rows[0], "Name", "HasChild"));
            Assert.Equal("有模板|1", Db.Text(dt.Rows[1], "Name", "HasChild"));

            // After that catalog is deleted, the new sibling is second in the list with HasChild
            // 0.
            new ContractCatalog().delete(long.Parse(named));
            Db.AddCatalog("新目录", root, null);
            Assert.Equal("新目录|0", Db.Text(template.ContractCatalogQuery(root).Rows[1], "Name", "HasChild"));
        }
    }
}

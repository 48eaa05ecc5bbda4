/*
 * Adds three catalog entries, the second under the ID of the first and the third under the second,
 * and finds each new ID with LastID as the largest ID that queryAll returns. It then binds the
 * catalog to a DropDownList and prints each item's text and value. Last, it inserts one contract
 * string twice and prints GetMaxContractID for the middle entry after each insert.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using ContractManagerLib;

namespace ContractManagerExample
{
    /// <summary>
    /// 示例：建三级合同目录，绑定到下拉列表并打印；按目录的编号规则添加两份合同
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ContractCatalog catalog = new ContractCatalog();
            catalog.add("01", "物业合同", "0", "1", null, "根目录");
            string rootID = LastID(catalog);
            catalog.add("0101", "服务合同", rootID, "1", "HT[Year][Number]{4}", null);
            string childID = LastID(catalog);
            catalog.add("010101", "保洁合同", childID, "1", null, null);

            DropDownList list = new DropDownList();
            catalog.BandSelect(list, null);
            foreach (ListItem item in list.Items)
            {
                Console.WriteLine(item.Text + "\t" + item.Value);
            }

            // 合同的 34 个值：编号取子目录的规则，其余按需填写
            string values = "'" + catalog.findItem(childID).Rows[0]["ContractIDRule"] + "'§'保洁服务合同'§null§null§null§" + childID;
            // The six values written before the loop plus the 28 added here make 34, joined by '§'
            // with no trailing separator.
            for (int i = 6; i < 34; i++)
            {
                values += "§null";
            }
            ContractInfo info = new ContractInfo();
            for (int i = 0; i < 2; i++)
            {
                info.InsertData(values, "1", "0");
                Console.WriteLine("合同编号: " + info.GetMaxContractID(long.Parse(childID)));
            }
        }

        /// <summary>
        /// 最后添加的目录ID
        /// </summary>
        static string LastID(ContractCatalog catalog)
        {
            DataTable dt = catalog.queryAll();
            int max = 0;
            foreach (DataRow dr in dt.Rows)
            {
                max = Math.Max(max, Convert.ToInt32(dr["ID"]));
            }
            // An empty table gives "0".
            return max.ToString();
        }
    }
}

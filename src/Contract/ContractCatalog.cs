/*
 * Manages the hierarchical contract catalog stored in Contract_ContractCatalog. It reads the rows,
 * builds them into a Tree and fills list controls with indented entries, and it also inserts,
 * updates and deletes catalog nodes. Each node carries LayerID, ParentID and the path columns
 * AncestorID and AncestorName, which add derives from the parent row so that later inserts can
 * extend them. Reads are ordered by LayerID and then OrderID, and Tree.load relies on that order
 * to see every parent before its children. Deletion walks down from a node in one SQL batch and
 * removes the whole subtree.
 */
using System;
using System.Web.UI.WebControls;
using System.Data;
using COSystemLib;
using COSystemLib.Base;


namespace ContractManagerLib
{
    /// <summary>
    /// 合同目录
    /// </summary>
    public class ContractCatalog : BusinessBase
    {
        /// <summary>
        /// Binds the base class to the Contract_ContractCatalog table, whose name the later methods
        /// read back through TableName.
        /// </summary>
        public ContractCatalog()
            : base("Contract_ContractCatalog")
        { 
        
        }
        /// <summary>
        /// 绑定合同树
        /// </summary>
        /// <param name="ddlTmp"></param>
        /// <param name="General"></param>
        public void BandSelect(System.Web.UI.WebControls.ListControl ddlTmp,string General)
        {
            // Rows arrive ordered by LayerID and OrderID, so the tree can be built in one pass and
            // siblings keep their OrderID order.
            DataTable dt = queryAll();

            Tree tmpTree = new Tree(dt);

            // Each top-level node is written here, and addTree recurses into it right after, so
            // the list comes out depth-first with every node directly under its parent.
            for (int i = 0; i < tmpTree.Root.Childs.Length; i++)
            {
                ListItem myitem = new ListItem();
                //如果是level最高级，直接显示在下拉列表中
                if (tmpTree.Root.Childs[i].LayerID == 1)
                {
                    myitem.Text = tmpTree.Root.Childs[i].Name;
                }
                else //如果不是最高级，在名称前面加两个短横线符号
                {
                    string tmp = "";
                    // The prefix has two dashes per level below the first: a node at LayerID 3
                    // loops for j = 2 and 3 and is shown as "----Name".
                    for (int j = 2; j <= tmpTree.Root.Childs[i].LayerID; j++)
                    {
                        tmp = tmp + "--";
                    }
                    myitem.Text = tmp + tmpTree.Root.Childs[i].Name;
                }
                // Item values are the catalog IDs as text, and General is matched against these
                // values below.
                myitem.Value = tmpTree.Root.Childs[i].ID.ToString();
                ddlTmp.Items.Add(myitem);
                addTree(ddlTmp, tmpTree.Root.Childs[i]);
            }
           

            // Only a DropDownList gets the placeholder and the preselection; other ListControl
            // types keep just the tree entries.
            if (ddlTmp is DropDownList)
            {
                if (General != null && General != "")
                {
                    // When General names an existing item, the placeholder with value "0" is still
                    // appended at the end, but the matching item is the one selected. If General
                    // matches nothing, no placeholder is added and the selection is left
                    // unchanged.
                    ListItem Item = ddlTmp.Items.FindByValue(General);
                    if (Item != null)
                    {
                        ddlTmp.ClearSelection();
                        ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                        Item.Selected = true;
                    }
                }
                else
                {
                    // With no General value, the placeholder is appended as the last item and
                    // selected by index.
                    ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                    ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
                }
               
            }
        }
        /// <summary>
        /// 绑定合同树
        /// </summary>
        /// <param name="ddlTmp"></param>
        /// <param name="iItem"></param>
        public void addTree(System.Web.UI.WebControls.ListControl ddlTmp, Item iItem)
        {
            // Depth-first: each child is added, then its own children, before the next sibling. A
            // node with children A (which has child A1) and B lists A, A1, B.
            for (int i = 0; i < iItem.Childs.Length; i++)
            {
                ListItem myitem = new ListItem();

                if (iItem.Childs[i].LayerID == 1)
                {
                    myitem.Text = iItem.Childs[i].Name;
                }
                else
                {
                    string tmp = "";
                    // Same indentation rule as BandSelect: LayerID - 1 pairs of dashes.
                    for (int j = 2; j <= iItem.Childs[i].LayerID; j++)
                    {
                        tmp = tmp + "--";
                    }
                    myitem.Text = tmp + iItem.Childs[i].Name;
                }
                myitem.Value = iItem.Childs[i].ID.ToString();
                ddlTmp.Items.Add(myitem);
                addTree(ddlTmp, iItem.Childs[i]);
            }
        }

        /// <summary>
        /// 查询所有的合同目录
        /// </summary>
        /// <returns></returns>
        public override int findAll()
        {
            // Same query and ordering as queryAll, but it runs through the base class submit,
            // which yields an int rather than a table.
            string Sql = " SELECT * FROM " + TableName + " ORDER BY LayerID,OrderID";

            return submit(Sql, OperatorType.select);
        }
        /// <summary>
        /// 查询所有的合同目录
        /// </summary>
        /// <returns></returns>
        public DataTable queryAll()
        {
            // The LayerID, OrderID ordering is required by Tree.load, which attaches each row to a
            // parent it must already have loaded.
            string Sql = " Select * from " + TableName + "   ORDER BY LayerID,OrderID ";

            DataTable dt = new DataTable();

            DataSource.Query(Sql, null, dt);

            return dt;
        }
        /// <summary>
        /// 取得层次
        /// </summary>
        /// <returns></returns>
        public int getLayer(string ID)
        {
         // Single quotes in ID are doubled so the value stays inside the string literal. A NULL
         // LayerID reads as 0, and a missing row also returns 0.
         string Sql = " SELECT ISNULL(LayerID,0) AS Layer FROM " + TableName + " WHERE ID = '" + (ID ?? "").Replace("'", "''") + "'";
         DataTable  dt = new DataTable();

         DataSource.Query(Sql, null, dt);
         if (dt != null && dt.Rows.Count > 0)
         {
             return PublicFuction.CNullToInt(dt.Rows[0].ItemArray[0]);
         }
         else
             return 0;
        }

        /// <summary>
        /// 取得合同目录
        /// </summary>
        /// <param name="ID">合同目录ID</param>
        /// <returns></returns>
        public DataTable findItem(string ID)
        {
            // Returns an empty table when no row has this ID. The add method reads Rows[0] of this
            // result directly, so it depends on the ID existing.
            string Sql = " SELECT * From " + TableName + "  Where ID = '" + (ID ?? "").Replace("'", "''") + "'";


            DataTable dt = new DataTable();

            DataSource.Query(Sql, null, dt);

            return dt;
        }
        /// <summary>
        /// 添加合同目录
        /// </summary>
        /// <returns></returns>
        public int add(string Code, string Name, string ParentID, string OrderID, string ContractIDRule, string Remark)
        {
             
            string LayerID,AncestorID,AncestorName ;

            // A ParentID that is null, empty or "0" makes the new node a root at layer 1. Any
            // other value is looked up and must exist, because Rows[0] is read without a check.
            if ((ParentID != null && !ParentID.Equals("")) && !ParentID.Equals("0"))
            {
                DataTable  dt = findItem(ParentID); 
                //计算新子节点的层数

                LayerID = ( PublicFuction.CNullToInt(dt.Rows[0]["LayerID"]) + 1).ToString();

                //计算新子节点的祖先节点+本节点
                AncestorID = PublicFuction.CNullToInt(dt.Rows[0]["LayerID"]) > 1 ? dt.Rows[0]["AncestorID"].ToString() : "|";

                // AncestorID is the chain of ancestor IDs wrapped in pipes, and AncestorName joins
                // names with "->". Under a layer-1 parent with ID 5, the new node gets AncestorID
                // "|5|" and AncestorName equal to its own Name. Under a layer-2 node with ID 8 and
                // AncestorID "|5|", it gets "|5|8|" and that node's AncestorName + "->" + Name.
                AncestorName =  PublicFuction.CNullToInt(dt.Rows[0]["LayerID"]) > 1 ? dt.Rows[0]["AncestorName"].ToString() + "->" : "";

                AncestorID += dt.Rows[0]["ID"].ToString() + "|";
                AncestorName += Name;

                Parameters.addParameter("@ParentID", ParentID);
                Parameters.addParameter("@AncestorID", AncestorID);
                Parameters.addParameter("@AncestorName", AncestorName);

            }
            else//如果不存在则是根目录
            {
                // Root nodes store ParentID "0", an empty AncestorID and their own name as
                // AncestorName, and later children build on these values.
                LayerID = "1";
                AncestorID = "";
                AncestorName = Name;

                Parameters.addParameter("@ParentID", "0");
                Parameters.addParameter("@AncestorID", AncestorID);
                Parameters.addParameter("@AncestorName", AncestorName);
                
            }
            
            // A null optional field adds no parameter, while an empty string still does.
            if(Code != null)
               Parameters.addParameter("@Code", Code);

            Parameters.addParameter("@Name", Name);

            if(OrderID != null)
              Parameters.addParameter("@OrderID", OrderID);
            
            if(Remark != null)
               Parameters.addParameter("@Remark", Remark);

            if(ContractIDRule != null)
               Parameters.addParameter("@ContractIDRule", ContractIDRule);
         
           
         
            Parameters.addParameter("@layerID", LayerID);
            
             
            // The insert is built from everything collected in the base object's Parameters above.
            return submit(OperatorType.insert);
        }

        /// <summary>
        /// 删除合同目录
        /// </summary>
        public int delete(long Id)
        {
            // Removes the node and all its descendants in one SQL batch. #temp1 starts with the
            // node's ID, and each pass of the loop adds the children of everything collected so
            // far. The loop runs from the node's layer to the deepest layer, which gives enough
            // passes: a layer-2 node with a maximum layer of 4 gets three passes for descendants
            // at layers 3 and 4. IDs collected again on later passes only repeat entries in the IN
            // list. If Id matches no row, @curlayer stays NULL, the loop is skipped and nothing is
            // deleted.
            string strSql = " declare @curlayer int " // 当前层
                            +"\n declare @maxlayer int "
                            +"\n select @curlayer=ISNULL(LayerID,0)  from "+TableName+" where  id=" + Convert.ToString(Id)  // 取当层
                               + "\n select @maxlayer=ISNULL(max(LayerID),0)  from "+TableName//取得最大层号
                            + "\n Create Table #Temp1( "
                            +"\n ID bigint "
                            +"\n ) "
                            +"\n Insert Into  #temp1  "
                            +"\n	select ID  from "+TableName+" where  ID=" + Convert.ToString(Id)//取得当前成对删除
                            + "\n while @curlayer<=@maxlayer "//循环自根到叶子
                            +"\n begin "
                            +"\n insert into #temp1 select ID from "+TableName+" where ParentID in(select ID from #temp1) "
                            +"\n select @curlayer=@curlayer+1 "
                            +"\n end "
                            + "\n delete "+TableName+" where ID in (select ID from #temp1)"

			                + "\n DROP Table #temp1 ";
            ReturnCode rc = DataSource.Execute(strSql, null);
            // A positive Code counts as success. A message is shown in both cases, and Code is
            // returned to the caller.
            if (rc.Code > 0)
            {
                PublicFuction.PopMsg("处理成功!");

            }
            else
            {
                PublicFuction.PopMsg("处理失败!" + rc.Message);
            }
            return rc.Code;

        }



     

        /// <summary>
        /// 修改合同目录
        /// </summary>
        public int update(string Code, string Name, string ParentID, string OrderID, string ContractIDRule, string Remark,string id)
        {
            // Only non-null fields are set, through the same Parameters collection that add uses.
            if (Code != null)
                Parameters.addParameter("@Code", Code);

            Parameters.addParameter("@Name", Name);

            if (OrderID != null)
                Parameters.addParameter("@OrderID", OrderID);

            if (Remark != null)
                Parameters.addParameter("@Remark", Remark);

            if (ContractIDRule != null)
                Parameters.addParameter("@ContractIDRule",ContractIDRule);

            //条件
   
            Parameters.addConditions("AND", "ID='" + (id ?? "").Replace("'", "''") + "'");
           
            // The row is chosen by an ID condition passed as a literal with single quotes doubled,
            // joined with AND.
            return submit(OperatorType.update);
        }
    }
}

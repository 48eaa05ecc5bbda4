/*
 * Holds the contract catalog as an in-memory tree of Item nodes built from catalog rows. Tree
 * keeps a blank root Item with ID 0. load hangs each LayerID 1 row directly on that root and each
 * deeper row under the node whose ID matches its ParentID, which it finds by a depth-first search.
 * Rows must come parent before child, which ordering by LayerID provides.
 * ContractCatalog.BandSelect walks the finished tree to fill list controls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using COSystemLib.Base;

namespace ContractManagerLib
{
    /// <summary>
    /// 树对象
    /// </summary>
    public class Item
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public Item()
        {

        }
        /// <summary>
        /// 用DataRow初始化对象
        /// </summary>
        /// <param name="dr">DataRow</param>
       public Item(DataRow dr)
        {
            // The row must contain every column read here, since indexing a DataRow by a missing
            // column name throws.
            id = PublicFuction.CNullToInt(dr["ID"]);
            code = PublicFuction.CNullToStr(dr["Code"]);
            name = PublicFuction.CNullToStr(dr["Name"]);
            parentID = PublicFuction.CNullToInt(dr["ParentID"]);
            layerID = PublicFuction.CNullToInt(dr["LayerID"]);
            orderID = PublicFuction.CNullToStr(dr["OrderID"]);
            ancestorID = PublicFuction.CNullToStr(dr["AncestorID"]);
            contractIDRule= PublicFuction.CNullToStr(dr["ContractIDRule"]);
            remark = PublicFuction.CNullToStr(dr["Remark"]);
        }


       /// <summary>
       /// Child nodes in insertion order. Only addChild adds to this list, and Childs hands out
       /// copies of it.
       /// </summary>
       ArrayList childs = new ArrayList();

       /// <summary>
       /// Set only by the DataRow constructor, so a node made with the parameterless constructor,
       /// such as the tree root, has ID 0.
       /// </summary>
       int id;
       /// <summary>
       /// ID
       /// </summary>
       public int ID
       {
           get { return id; }
       }


       string code;
       /// <summary>
       /// 目录代码
       /// </summary>
       public string Code
       {
           get { return code; }
           set { code = value; }
       }

       string name;
       /// <summary>
       /// 目录名称
       /// </summary>
       public string Name
       {
           get { return name; }
           set { name = value; }
       }

       int parentID;
       /// <summary>
       /// 父目录编码
       /// </summary>
       public int ParentID
       {
           get { return parentID; }
           set { parentID = value; }
       }

       int layerID;
       /// <summary>
       /// 层数
       /// </summary>
       public int LayerID
       {
           get { return layerID; }
           set { layerID = value; }
       }
       string orderID;
       /// <summary>
       /// 排序
       /// </summary>
       public string OrderID
       {
           get { return orderID; }
           set { orderID = value; }
       }
       string ancestorID;
       /// <summary>
       /// 祖先的ID
       /// </summary>
       public string AncestorID
       {
           get { return ancestorID; }
           set { ancestorID = value; }
       }

       string contractIDRule;
       /// <summary>
       /// 合同编号规则
       /// </summary>
       public string ContractIDRule
       {
           get { return contractIDRule; }
           set { contractIDRule  = value; }
       }
       string remark;
       /// <summary>
       /// 备注
       /// </summary>
       public string Remark
       {
           get { return remark; }
           set { remark = value; }
       }


       /// <summary>
       /// 是否有下级目录
       /// </summary>
       public bool hasChild
       {
           get
           {
               // Copies the whole child list just to count it.
               return Childs.Length > 0;
           }
       }
       

        /// <summary>
       /// 目录的下级目录
        /// </summary>
       public Item[] Childs
       {
           get
           {
               // Each read copies the list into a new array, so changes to the returned array
               // leave the node's children untouched.
               Item[] tmpResult = new Item[childs.Count];

               childs.CopyTo(tmpResult);

               return tmpResult;
           }
       }
       /// <summary>
       /// 添加下级目录
       /// </summary>
       /// <param name="item">目录对象</param>
       public void addChild(Item item)
       {
           childs.Add(item);
       }

       /// <summary>
       /// 查找下级目录
       /// </summary>
       /// <param name="id">目录的ID</param>
       /// <returns>目录对象</returns>
       public Item getChildById(int id)
       {
           // Searches the subtree depth-first but never compares the node's own ID. Each child is
           // checked, then its descendants, and the first match ends the loop; null means no
           // descendant has the ID. Every Childs[i] access copies the child array.
           Item result = null;

           for (int i = 0; i < childs.Count; i++)
           {
               int cid = Childs[i].ID;
               if (cid.Equals(id))
                   result = Childs[i];
               else
                   if (Childs[i].hasChild)
                   {
                       result = Childs[i].getChildById(id);
                   }

               if (result != null)
                   break;

           }

           return result;
       }


    }
    /// <summary>
    /// 目录树对象
    /// </summary>
    public class Tree
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public Tree()
        {

        }
       
        /// <summary>
        /// 根据DataTable初始化
        /// </summary>
        /// <param name="dt">DataTable</param>
        public Tree(DataTable dt )
        {
            load(dt);
        }
        /// <summary>
        /// 根目录对象
        /// </summary>
        public Item Root
        {
            get { return root; }
        }
        /// <summary>
        /// 将DateTable生成树
        /// </summary>
        /// <param name="dt">DataTable</param>
        public void load(DataTable dt)
        {
            Item tmp=null;

            if (dt.Rows.Count == 0)
                return;
            int count = dt.Rows.Count;

            for (int i = 0; i < count; i++)
            {
                DataRow dr = dt.Rows[i];

                tmp = new Item(dr);

                // A LayerID 1 row goes under the root, whatever its ParentID holds.
                if (tmp.LayerID == 1)
                {
                    root.addChild(tmp);
                }
                else
                {
                    // The parent must already be in the tree; otherwise getChildById returns null
                    // and this call throws. Rows must therefore be sorted parents first, as
                    // ContractCatalog.queryAll does by LayerID.
                    root.getChildById(PublicFuction.CNullToInt( dr["ParentID"])).addChild(tmp);
                }


            }

        }
        /// <summary>
        /// 根据id查找目录对象
        /// </summary>
        /// <param name="id">目录ID</param>
        /// <returns>目录对象</returns>
        public Item findById(int id)
        {

            return root.getChildById(id);
        }
        /// <summary>
        /// 根据ID查找父亲节点对象
        /// </summary>
        /// <param name="id">节点ID</param>
        /// <returns>目录对象</returns>
        public Item findParentById(int id)
        {
            // ContractCatalog.add writes ParentID 0 for a top-level node, and the root's own ID is
            // never compared. The result is therefore null unless some descendant has ID 0.
            Item tmp = root.getChildById(id);

            if (tmp != null)
                return root.getChildById(tmp.ParentID);
            else
                return null;

        }

        /// <summary>
        /// A placeholder node with no row data; its children are the top-level catalog entries.
        /// </summary>
        Item root = new Item();
    }
}

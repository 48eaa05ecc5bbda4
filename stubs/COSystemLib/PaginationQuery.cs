// 替身：公司框架 COSystemLib 的 PaginationQuery（列表的查询条件与分页）。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace COSystemLib
{
    /// <summary>
    /// 分页查询基类
    /// </summary>
    public class PaginationQuery
    {
        string businessKey = "";
        string selectKeySql = "";
        string selectDataSql = "";
        string fromAndJoinSql = "";
        string whereSql = "";
        string orderSql = "";

        /// <summary>
        /// 业务键
        /// </summary>
        public void DefineBusinessKey(string sql)
        {
            businessKey = sql;
        }

        /// <summary>
        /// 查询 ID 的 select
        /// </summary>
        public void DefineSelectKeySql(string sql)
        {
            selectKeySql = sql;
        }

        /// <summary>
        /// 查询数据的 select
        /// </summary>
        public void DefineSelectDataSql(string sql)
        {
            selectDataSql = sql;
        }

        /// <summary>
        /// from 与 join
        /// </summary>
        public void DefineFromAndJoinSql(string sql)
        {
            fromAndJoinSql = sql;
        }

        /// <summary>
        /// where 条件
        /// </summary>
        public void DefineWhereSql(string sql)
        {
            whereSql = sql;
        }

        /// <summary>
        /// 排序
        /// </summary>
        public void DefineOrderSql(string sql)
        {
            orderSql = sql;
        }

        /// <summary>
        /// where 条件
        /// </summary>
        public string WhereSql
        {
            get { return whereSql; }
            set { whereSql = value; }
        }

        /// <summary>
        /// 设置查询条件
        /// </summary>
        public virtual void SetWhereSql(string BindCondition)
        {
            Hashtable htSearchFields;
            WhereSql += GetStandardWhereSql(BindCondition, out htSearchFields);
        }

        /// <summary>
        /// 由“字段=值&amp;字段=值”生成 where 条件，空值跳过，值含 % 用 like
        /// </summary>
        public static string GetStandardWhereSql(string BindCondition, out Hashtable htSearchFields)
        {
            htSearchFields = new Hashtable();
            string where = "";
            foreach (string pair in (BindCondition ?? "").Split('&'))
            {
                int i = pair.IndexOf('=');
                string value = i < 0 ? "" : pair.Substring(i + 1).Trim();
                if (value == "")
                {
                    continue;
                }
                string field = pair.Substring(0, i).Trim();
                htSearchFields[field] = value;
                where += " and " + field + (value.IndexOf('%') >= 0 ? " like '" : " = '") + value.Replace("'", "''") + "'";
            }
            return where;
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="PageIndex">页号，从 1 起</param>
        /// <param name="PageSize">每页行数</param>
        /// <param name="totalCount">总行数</param>
        public DataTable Query(int PageIndex, int PageSize, out int totalCount)
        {
            DataTable keys = new DataTable();
            DataSource.Query(selectKeySql + fromAndJoinSql + whereSql + " " + orderSql, null, keys);
            List<string> ids = new List<string>();
            foreach (DataRow dr in keys.Rows)
            {
                if (!ids.Contains(dr[0].ToString()))
                {
                    ids.Add(dr[0].ToString());
                }
            }
            totalCount = ids.Count;
            int start = (PageIndex - 1) * PageSize;
            string page = "NULL";
            for (int i = start; i < ids.Count && i < start + PageSize; i++)
            {
                page += "," + ids[i];
            }
            DataTable dt = new DataTable();
            DataSource.Query(selectDataSql + fromAndJoinSql + "where a.ID in (" + page + ") " + orderSql, null, dt);
            return dt;
        }
    }
}

// 替身：公司框架 COSystemLib 的 BusinessBase（单表的增改与查询）。
using System;
using System.Data;

namespace COSystemLib
{
    /// <summary>
    /// 业务基类
    /// </summary>
    public class BusinessBase
    {
        string tableName;
        ParameterList parameters = new ParameterList();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tableName">表名</param>
        public BusinessBase(string tableName)
        {
            this.tableName = tableName;
        }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return tableName; }
        }

        /// <summary>
        /// 参数
        /// </summary>
        public ParameterList Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// 表的行数
        /// </summary>
        public virtual int findAll()
        {
            return submit("select * from " + TableName, OperatorType.select);
        }

        /// <summary>
        /// 以参数插入或修改，返回行数
        /// </summary>
        public int submit(OperatorType type)
        {
            string names = "";
            string values = "";
            for (int i = 0; i < parameters.Names.Count; i++)
            {
                string name = parameters.Names[i];
                string column = name.TrimStart('@');
                names += (i > 0 ? "," : "") + column;
                values += (i > 0 ? "," : "") + (type == OperatorType.insert ? name : column + "=" + name);
            }
            string sql = type == OperatorType.insert
                ? "insert into " + TableName + " (" + names + ") values (" + values + ")"
                : "update " + TableName + " set " + values + " where 1=1" + parameters.Conditions;
            ReturnCode rc = DataSource.Execute(sql, parameters);
            parameters = new ParameterList();
            return rc.Code;
        }

        /// <summary>
        /// 执行查询，返回行数
        /// </summary>
        public int submit(string sql, OperatorType type)
        {
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt.Rows.Count;
        }
    }
}

using System;
using System.Data;
using COSystemLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContractManagerLib.Tests
{
    /// <summary>
    /// 测试共用：直接读写数据库
    /// </summary>
    static class Db
    {
        /// <summary>
        /// 查询行
        /// </summary>
        public static DataTable Rows(string sql)
        {
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            Assert.True(rc.Code >= 0, rc.Message);
            return dt;
        }

        /// <summary>
        /// 第一行第一列
        /// </summary>
        public static object Value(string sql)
        {
            return Rows(sql).Rows[0][0];
        }

        /// <summary>
        /// 表中最后插入的 ID
        /// </summary>
        public static string LastID(string table)
        {
            return Value("select max(ID) from " + table).ToString();
        }

        /// <summary>
        /// 执行，并断言成功
        /// </summary>
        public static void Run(string sql)
        {
            ReturnCode rc = DataSource.Execute(sql, null);
            Assert.True(rc.Code >= 0, rc.Message);
        }
    }
}

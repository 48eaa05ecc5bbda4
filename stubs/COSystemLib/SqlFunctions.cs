// 替身的一部分：SQL Server 的函数与“+”在 SQLite 中的实现，供 DataSource 改写后的 SQL 调用。
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace COSystemLib
{
    /// <summary>
    /// T-SQL 的“+”：两个字符串相连，其余相加
    /// </summary>
    [SqliteFunction(Name = "TSQL_ADD", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TSqlAdd : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
            {
                return DBNull.Value;
            }
            if (args[0] is string && args[1] is string)
            {
                return (string)args[0] + (string)args[1];
            }
            decimal sum = Convert.ToDecimal(args[0], CultureInfo.InvariantCulture) + Convert.ToDecimal(args[1], CultureInfo.InvariantCulture);
            if (args[0] is long && args[1] is long)
            {
                return (long)sum;
            }
            return (double)sum;
        }
    }

    /// <summary>
    /// CONVERT 与 CAST：参数为类型名、长度、值、样式
    /// </summary>
    [SqliteFunction(Name = "TSQL_CONVERT", Arguments = 4, FuncType = FunctionType.Scalar)]
    public class TSqlConvert : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string type = args[0].ToString().ToLower();
            if (args[2] is DBNull)
            {
                return DBNull.Value;
            }
            if (type == "int" || type == "bigint")
            {
                return (long)decimal.Truncate(Convert.ToDecimal(args[2], CultureInfo.InvariantCulture));
            }
            if (type == "char" || type == "varchar")
            {
                string text = Convert.ToString(args[2], CultureInfo.InvariantCulture);
                if (Convert.ToString(args[3]) == "112")
                {
                    text = DateTime.Parse(text, CultureInfo.InvariantCulture).ToString("yyyyMMdd");
                }
                int length = Convert.ToInt32(args[1]);
                return length > 0 && text.Length > length ? text.Substring(0, length) : text;
            }
            return args[2];
        }
    }

    /// <summary>
    /// CHARINDEX：从 1 起的位置，找不到为 0
    /// </summary>
    [SqliteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TSqlCharIndex : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
            {
                return DBNull.Value;
            }
            return (long)(Convert.ToString(args[1]).IndexOf(Convert.ToString(args[0]), StringComparison.OrdinalIgnoreCase) + 1);
        }
    }

    /// <summary>
    /// GETDATE：当前时间
    /// </summary>
    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class TSqlGetDate : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// POWER：整数的幂仍为整数
    /// </summary>
    [SqliteFunction(Name = "POWER", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TSqlPower : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
            {
                return DBNull.Value;
            }
            double result = Math.Pow(Convert.ToDouble(args[0], CultureInfo.InvariantCulture), Convert.ToDouble(args[1], CultureInfo.InvariantCulture));
            if (args[0] is long && args[1] is long)
            {
                return (long)result;
            }
            return result;
        }
    }
}

// 替身的一部分：SQL Server 的函数与“+”在 SQLite 中的实现，供 DataSource 改写后的 SQL 调用。
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace COSystemLib
{
    /// <summary>
    /// 替身函数的基类：异常穿不过 SQLite 的本机代码，先记在 Error，语句执行完后由 DataSource 抛出
    /// </summary>
    public abstract class TSqlFunction : SqliteFunction
    {
        public static Exception Error;

        public override object Invoke(object[] args)
        {
            try
            {
                return Call(args);
            }
            catch (Exception ex)
            {
                Error = Error ?? ex;
                return DBNull.Value;
            }
        }

        protected abstract object Call(object[] args);

        /// <summary>
        /// 按十进制取数：'' 为 0，如 SQL Server 把 '' 转为 int 或 money
        /// </summary>
        public static decimal Number(object value)
        {
            if (value is string && ((string)value).Trim() == "")
            {
                return 0;
            }
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 两个整数的结果仍为整数，其余为浮点数
        /// </summary>
        public static object Result(decimal value, object[] args)
        {
            if (args[0] is long && args[1] is long)
            {
                return (long)value;
            }
            return (double)value;
        }
    }

    /// <summary>
    /// T-SQL 的“+”：两个字符串相连，其余按十进制相加
    /// </summary>
    [SqliteFunction(Name = "TSQL_ADD", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TSqlAdd : TSqlFunction
    {
        protected override object Call(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
            {
                return DBNull.Value;
            }
            if (args[0] is string && args[1] is string)
            {
                return (string)args[0] + (string)args[1];
            }
            return Result(Number(args[0]) + Number(args[1]), args);
        }
    }

    /// <summary>
    /// T-SQL 的“-”：按十进制相减
    /// </summary>
    [SqliteFunction(Name = "TSQL_SUBTRACT", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TSqlSubtract : TSqlFunction
    {
        protected override object Call(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
            {
                return DBNull.Value;
            }
            return Result(Number(args[0]) - Number(args[1]), args);
        }
    }

    /// <summary>
    /// SUM：按十进制合计，跳过 NULL；没有值为 NULL，全为整数则为整数
    /// </summary>
    [SqliteFunction(Name = "TSQL_SUM", Arguments = 1, FuncType = FunctionType.Aggregate)]
    public class TSqlSum : TSqlFunction
    {
        /// <summary>
        /// 一组的合计
        /// </summary>
        class Total
        {
            public decimal Sum;
            public bool Integer = true;
        }

        public override void Step(object[] args, int stepNumber, ref object contextData)
        {
            object value = Invoke(args);
            if (value is decimal)
            {
                Total total = contextData as Total ?? new Total();
                total.Integer = total.Integer && args[0] is long;
                total.Sum += (decimal)value;
                contextData = total;
            }
        }

        protected override object Call(object[] args)
        {
            return args[0] is DBNull ? (object)DBNull.Value : Number(args[0]);
        }

        public override object Final(object contextData)
        {
            Total total = contextData as Total;
            if (total == null)
            {
                return DBNull.Value;
            }
            return total.Integer ? (object)(long)total.Sum : (double)total.Sum;
        }
    }

    /// <summary>
    /// CONVERT 与 CAST：参数为类型名、长度、值、样式
    /// </summary>
    [SqliteFunction(Name = "TSQL_CONVERT", Arguments = 4, FuncType = FunctionType.Scalar)]
    public class TSqlConvert : TSqlFunction
    {
        protected override object Call(object[] args)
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
                // Only style 112 changes the text; other styles, which SQL Server uses to format
                // date and number values, are ignored.
                if (Convert.ToString(args[3]) == "112")
                {
                    text = DateTime.Parse(text, CultureInfo.InvariantCulture).ToString("yyyyMMdd");
                }
                int length = Convert.ToInt32(args[1]);
                return length > 0 && text.Length > length ? text.Substring(0, length) : text;
            }
            // Types other than int, bigint, char and varchar, with nvarchar and datetime among
            // them, return the value unchanged, where SQL Server converts it or fails.
            return args[2];
        }
    }

    /// <summary>
    /// CHARINDEX：从 1 起的位置，找不到为 0
    /// </summary>
    [SqliteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TSqlCharIndex : TSqlFunction
    {
        protected override object Call(object[] args)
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
    public class TSqlGetDate : TSqlFunction
    {
        protected override object Call(object[] args)
        {
            // The time is returned as text, not as a datetime value as in SQL Server.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// POWER：整数的幂仍为整数
    /// </summary>
    [SqliteFunction(Name = "POWER", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TSqlPower : TSqlFunction
    {
        protected override object Call(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
            {
                return DBNull.Value;
            }
            double result = Math.Pow(Convert.ToDouble(args[0], CultureInfo.InvariantCulture), Convert.ToDouble(args[1], CultureInfo.InvariantCulture));
            // SQL Server gives POWER the type of its first argument, so POWER(2, 0.5) is 1 there;
            // here a fractional exponent gives a double, about 1.414.
            if (args[0] is long && args[1] is long)
            {
                return (long)result;
            }
            return result;
        }
    }
}

// 替身：公司框架 COSystemLib 的 PublicFuction（公共转换与提示）。
using System;
using System.Collections;
using System.Globalization;
using System.Web;
using COSystemLib;

namespace COSystemLib.Base
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public class PublicFuction
    {
        /// <summary>
        /// 转为整数，空值或非数字为 0
        /// </summary>
        public static int CNullToInt(object value)
        {
            decimal result;
            if (decimal.TryParse(CNullToStr(value), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                return (int)result;
            }
            return 0;
        }

        /// <summary>
        /// 转为字符串，空值为 ""
        /// </summary>
        public static string CNullToStr(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 单引号加倍
        /// </summary>
        public static string CStrToSqlStr(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 在当前页面弹出提示
        /// </summary>
        public static void PopMsg(string msg)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Response.Write("<script>alert('" + msg + "');</script>");
            }
        }

        /// <summary>
        /// Hashtable 转为参数列表，键前补 @
        /// </summary>
        public static ParameterList Hashtable2PlNoTrans(Hashtable ht)
        {
            ParameterList pl = new ParameterList();
            foreach (DictionaryEntry de in ht)
            {
                string name = de.Key.ToString();
                pl.addParameter(name.StartsWith("@") ? name : "@" + name, de.Value);
            }
            return pl;
        }
    }
}

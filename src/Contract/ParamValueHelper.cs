/*
 * Turns the literal SQL values a page sends into a ParameterList in which the value at index i is
 * named @p{i}, so statements can refer to the values by position.
 */
using System;
using COSystemLib;

namespace ContractManagerLib
{
    /// <summary>
    /// 页面传来的参数值：每个都是 SQL 常量（'abc'、5、null）
    /// </summary>
    internal static class ParamValueHelper
    {
        /// <summary>
        /// 第 i 个值作为参数 @p{i}：null 为空值，'…' 去掉引号并还原其中的 ''，其余（数字）原样
        /// </summary>
        /// <param name="ParamValues">参数值</param>
        /// <returns>参数列表</returns>
        public static ParameterList ToParameterList(string[] ParamValues)
        {
            ParameterList lst = new ParameterList();
            for (int i = 0; i < ParamValues.Length; i++)
            {
                // The value is trimmed before testing, so " NULL " also becomes DBNull; a null
                // array element throws here instead.
                string value = ParamValues[i].Trim();
                if (value.ToLower() == "null")
                {
                    lst.addParameter("@p" + i, DBNull.Value);
                }
                else if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                {
                    // Needs two or more characters, so 'it''s' becomes it's, while a lone ' falls
                    // through and is passed on as written.
                    lst.addParameter("@p" + i, value.Substring(1, value.Length - 2).Replace("''", "'"));
                }
                else
                {
                    lst.addParameter("@p" + i, value);
                }
            }
            return lst;
        }
    }
}

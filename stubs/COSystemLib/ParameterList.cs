// 替身：公司框架 COSystemLib 的 ParameterList（SQL 参数与条件）。
using System;
using System.Collections.Generic;
using System.Data;

namespace COSystemLib
{
    /// <summary>
    /// 参数列表
    /// </summary>
    public class ParameterList
    {
        internal List<string> Names = new List<string>();
        internal List<object> Values = new List<object>();
        internal string Conditions = "";

        /// <summary>
        /// 添加参数
        /// </summary>
        public void addParameter(string name, object value)
        {
            Names.Add(name);
            Values.Add(value);
        }

        /// <summary>
        /// 添加指定类型的参数
        /// </summary>
        public void addParameter(string name, SqlDbType type, int size, object value)
        {
            addParameter(name, value);
        }

        /// <summary>
        /// 添加条件
        /// </summary>
        public void addConditions(string op, string condition)
        {
            Conditions += " " + op + " " + condition;
        }
    }
}

// 替身：公司框架 COSystemLib 的 ReturnCode（执行结果）。
using System;

namespace COSystemLib
{
    /// <summary>
    /// 执行结果：Code 小于 0 为失败，否则为插入、修改、删除的行数
    /// </summary>
    public class ReturnCode
    {
        /// <summary>
        /// 结果代码
        /// </summary>
        public int Code;

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message = "";

        /// <summary>
        /// 摘要
        /// </summary>
        public string Summary = "";
    }
}

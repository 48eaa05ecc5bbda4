// 替身：公司框架 COSystemLib 的 OperatorType（BusinessBase.submit 的操作类型）。
using System;

namespace COSystemLib
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperatorType
    {
        select,
        insert,
        update
    }
}

/*
 * Defines a property-only attribute whose PKField flag, false by default, marks a primary key.
 */
using System;

namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 字段特性：PKField 标记主键（CommonFunctionHelper.JudgePKFiled 读取）
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FieldAttribute : Attribute
    {
        public bool PKField { get; set; }
    }
}

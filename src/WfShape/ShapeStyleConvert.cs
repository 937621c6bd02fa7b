/*
 * Lets a PropertyGrid show and accept ShapeStyle values as the names in m_Names: value v is shown
 * as m_Names[v + 1], and the name at index n reads back as (ShapeStyle)(n - 1). Everything else
 * falls through to EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WfShape
{
    /// <summary>
    /// 图形样式转换器：以中文名称显示 ShapeStyle 的各个值
    /// </summary>
    public class ShapeStyleConvert : EnumConverter
    {
        /// <summary>
        /// 各样式的显示名称，按 ShapeStyle 的值 -1..5 排列
        /// </summary>
        static readonly string[] m_Names = { "无", "连线", "开始", "状态", "分支", "合并", "结束" };

        public ShapeStyleConvert()
            : base(typeof(ShapeStyle))
        {
        }

        public ShapeStyleConvert(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ShapeStyle)
            {
                // For example, -1 shows as "无" and 5 shows as "结束".
                return m_Names[(int)value + 1];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A value that is not a string becomes null, which is found at index -1, so it goes to
            // the base converter.
            int index = Array.IndexOf(m_Names, value as string);
            if (index >= 0)
            {
                return (ShapeStyle)(index - 1);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

/*
 * Converts enum values to and from display names for property grids. Each value's name is looked
 * up in the resource manager under the type name and value name, falling back to the plain name.
 * Parsing reverses this by scanning every value for a matching display name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 以资源中的名称显示枚举值：资源键为“枚举类型名_值名”，如 Orientation_Horizontal；
    /// 没有该资源时显示值名
    /// </summary>
    public class LocalizationEnumConverter : EnumConverter
    {
        private ResourceManager m_ResourceManager;

        public LocalizationEnumConverter(Type type, ResourceManager rm)
            : base(type)
        {
            m_ResourceManager = rm;
        }

        private string GetDisplayName(object value, CultureInfo culture)
        {
            string name = Enum.GetName(EnumType, value);
            // ResourceManager.GetString returns null for a missing key, and the ?? turns that into
            // the value's own name.
            return m_ResourceManager.GetString(EnumType.Name + "_" + name, culture) ?? name;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The type check is exact, so other types and non-string targets go to the base
            // converter.
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return GetDisplayName(value, culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s != null)
            {
                foreach (object v in Enum.GetValues(EnumType))
                {
                    // The comparison is exact and the first match wins, so two values sharing a
                    // display name always parse to the first. Text that matches nothing falls to
                    // the base converter, which parses value names.
                    if (GetDisplayName(v, culture) == s)
                    {
                        return v;
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

/*
 * Orders properties in a property grid: a converter that exposes sub-properties sorts them by the
 * number given in PropertyOrderAttribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 属性表中属性的顺序
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        private int m_Order;

        public PropertyOrderAttribute(int order)
        {
            m_Order = order;
        }

        public int Order { get { return m_Order; } }
    }

    /// <summary>
    /// 按 PropertyOrder 排列属性（未标注的排在最前）
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            List<OrderPair> pairs = new List<OrderPair>();
            foreach (PropertyDescriptor pd in pdc)
            {
                // Unmarked properties get order 0; after OrderPair's own sort, the name list is
                // passed to PropertyDescriptorCollection.Sort, which returns the reordered
                // collection.
                PropertyOrderAttribute po = (PropertyOrderAttribute)pd.Attributes[typeof(PropertyOrderAttribute)];
                pairs.Add(new OrderPair(pd.Name, po == null ? 0 : po.Order));
            }
            pairs.Sort();
            return pdc.Sort(pairs.ConvertAll(p => p.Key).ToArray());
        }
    }
}

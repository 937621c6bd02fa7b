/*
 * Lists the host's controls whose type matches any of the given types. It returns two parallel
 * arrays, one of names and one of captions, in the collection's order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 业务控件的用途
    /// </summary>
    public enum YwCtrlType
    {
        /// <summary>
        /// 按步骤设置的控件
        /// </summary>
        StepItem
    }

    public static partial class GlobalVars
    {
        /// <summary>
        /// 取宿主业务控件中类型属于selCtrls的控件：[0]名称，[1]标题
        /// （components为null时两组都为空）
        /// </summary>
        public static string[][] GetYwCtrlItems(ComponentCollection components, YwCtrlType ctrlType, Type[] selCtrls)
        {
            List<string> names = new List<string>();
            List<string> captions = new List<string>();
            if (components != null)
            {
                foreach (IComponent comp in components)
                {
                    Control c = comp as Control;
                    // IsInstanceOfType also matches subclasses, so a type in selCtrls selects
                    // controls derived from it too. Components that are not Controls are skipped.
                    if (c != null && Array.Exists(selCtrls, t => t.IsInstanceOfType(c)))
                    {
                        names.Add(c.Name);
                        // 标题取AccessibleName，未设时取Text
                        captions.Add(string.IsNullOrEmpty(c.AccessibleName) ? c.Text : c.AccessibleName);
                    }
                }
            }
            // Both arrays always have the same length, and index i in one pairs with index i in
            // the other.
            return new string[][] { names.ToArray(), captions.ToArray() };
        }
    }
}

/*
 * Dialog for editing the flow-wide control settings as a table. Assigning PropertySetting loads
 * that table into the grid. On acceptance a new CtrolProperty is built from the edited table,
 * carrying over the previous object's YwComponents and Config.
 */
using System;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 流程控件属性设置窗体：所有步骤的控件设置
    /// </summary>
    public class FormComponentSetting : SettingGridForm
    {
        CtrolProperty m_PropertySetting;

        public FormComponentSetting()
        {
            this.Text = "控件属性";
        }

        /// <summary>
        /// 流程的控件设置
        /// </summary>
        public CtrolProperty PropertySetting
        {
            get { return m_PropertySetting; }
            set
            {
                m_PropertySetting = value;
                // A null setting shows an empty grid instead of throwing.
                ShowTable(value == null ? null : value.PropTable, true);
            }
        }

        protected override void OnAccept()
        {
            // The setting object is replaced, not changed in place, so callers must read
            // PropertySetting again after acceptance to see the edits.
            CtrolProperty cp = new CtrolProperty(EditedTable);
            if (m_PropertySetting != null)
            {
                cp.YwComponents = m_PropertySetting.YwComponents;
                cp.Config = m_PropertySetting.Config;
            }
            m_PropertySetting = cp;
        }
    }
}

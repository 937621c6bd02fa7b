/*
 * Wraps a control-settings DataTable for one step or the whole flow, together with the host's
 * business components and the flow configuration. Only the table is serialized: the other two
 * fields are NonSerialized, come back null after deserialization, and must be set again before
 * use. ToString gives the PropertyGrid its summary text.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 控件属性设置：一个步骤或整个流程的控件设置表
    /// </summary>
    [Serializable]
    public class CtrolProperty
    {
        #region Fields and Constructor
        DataTable m_PropTable;
        [NonSerialized]
        ComponentCollection m_YwComponents;
        [NonSerialized]
        WorkFlowConfig m_Config;

        public CtrolProperty(DataTable propTable)
        {
            m_PropTable = propTable;
        }
        #endregion

        #region Properties
        /// <summary>
        /// 控件设置表（列见DatabaseManager.CreateComponetSettingTable）
        /// </summary>
        [Browsable(false)]
        public DataTable PropTable
        {
            get { return m_PropTable; }
            set { m_PropTable = value; }
        }

        /// <summary>
        /// 宿主的业务控件
        /// </summary>
        [Browsable(false)]
        public ComponentCollection YwComponents
        {
            get { return m_YwComponents; }
            set { m_YwComponents = value; }
        }

        /// <summary>
        /// 流程配置
        /// </summary>
        [Browsable(false)]
        public WorkFlowConfig Config
        {
            get { return m_Config; }
            set { m_Config = value; }
        }
        #endregion

        public override string ToString()
        {
            // A null table and an empty one both read as 未设置. Rows marked Deleted but not yet
            // accepted still count in Rows.Count.
            if (m_PropTable != null && m_PropTable.Rows.Count > 0)
                return "．．．";
            else
                return "未设置";
        }
    }
}

/*
 * Holds built-in lookup tables indexed by the integer value of NodeType: a 15-row matrix of line
 * limits, template name and default text, a 15-slot picture array, and the control types that can
 * be set per step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 流程配置（内置）：各步骤类型的连线限制、模板名与默认文本，步骤图片，按步骤设置的控件类型
    /// </summary>
    public class WorkFlowConfig
    {
        /// <summary>
        /// 按 NodeType：[0] 最多入线数，[1] 最多出线数（"n" 不限），[2] 模板名，[3] 默认文本
        /// </summary>
        private readonly string[,] m_NodeConfig = new string[,]
        {
            { "0", "1", "开始", "开始" },
            { "1", "n", "分支", "分支" },
            { "n", "1", "合并", "合并" },
            { "1", "n", "单步", "单步" },
            { "1", "n", "审批", "审批" },
            { "1", "1", "传阅", "传阅" },
            { "1", "1", "通知", "通知" },
            { "1", "1", "全部应答", "全部应答" },
            { "1", "1", "各自应答", "各自应答" },
            { "1", "1", "条件应答", "条件应答" },
            { "1", "1", "投票", "投票" },
            { "1", "1", "计分", "计分" },
            { "1", "1", "内部子流程", "内部子流程" },
            { "1", "1", "外部子流程", "外部子流程" },
            { "1", "0", "结束", "结束" }
        };

        /// <summary>
        /// Fifteen slots, one per matrix row; this class never fills them, so each starts null.
        /// </summary>
        private readonly Bitmap[] m_Pictures = new Bitmap[15];

        private readonly Type[] m_SelCtrls = new Type[]
        {
            typeof(TextBoxBase), typeof(ComboBox), typeof(ListBox), typeof(CheckBox), typeof(RadioButton),
            typeof(DateTimePicker), typeof(NumericUpDown), typeof(Button), typeof(DataGridView)
        };

        /// <summary>
        /// Row i describes the NodeType whose integer value is i; frmPropSet reads column 2 that
        /// way. The array itself is returned, not a copy.
        /// </summary>
        public string[,] NodeConfig { get { return m_NodeConfig; } }

        /// <summary>
        /// 按 NodeType 的步骤图片，没有图片的为 null
        /// </summary>
        public Bitmap[] Pictures { get { return m_Pictures; } }

        /// <summary>
        /// 其实例可按步骤设置的控件类型
        /// </summary>
        public Type[] SelCtrls { get { return m_SelCtrls; } }
    }
}

/*
 * Shows a checklist of candidate steps and reports the ones the user checked. SetSteps fills the
 * list box and m_Steps in the same order, so a checked index maps back to its Node, and
 * CheckedSteps relies on that. ShowWith opens the form through the editor service when the
 * provider supplies one, and otherwise as an ordinary modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 步骤勾选窗体：自由流程设置与转移列表共用
    /// </summary>
    public class frmSelectSteps : Form
    {
        CheckedListBox lstSteps;
        Button btnOK;
        Button btnCancel;
        /// <summary>
        /// Index i here matches item i in lstSteps.
        /// </summary>
        List<Node> m_Steps = new List<Node>();

        public frmSelectSteps()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lstSteps = new CheckedListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            // lstSteps
            this.lstSteps.Location = new Point(8, 8);
            this.lstSteps.Size = new Size(264, 240);
            this.lstSteps.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstSteps.CheckOnClick = true;
            // btnOK
            this.btnOK.Text = "确定";
            this.btnOK.Location = new Point(116, 256);
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            // btnCancel
            this.btnCancel.Text = "取消";
            this.btnCancel.Location = new Point(197, 256);
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            // form
            this.ClientSize = new Size(280, 288);
            this.Controls.Add(this.lstSteps);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// 列出可选步骤，勾选checkedIds中的步骤
        /// </summary>
        public void SetSteps(IEnumerable<Node> steps, ICollection<Guid> checkedIds)
        {
            m_Steps.Clear();
            lstSteps.Items.Clear();
            foreach (Node n in steps)
            {
                m_Steps.Add(n);
                // Shows Text, or StepName when Text is empty; an item starts checked when its
                // NodeID is in checkedIds.
                lstSteps.Items.Add(string.IsNullOrEmpty(n.Text) ? n.StepName : n.Text, checkedIds.Contains(n.NodeID));
            }
        }

        /// <summary>
        /// 勾选的步骤
        /// </summary>
        public List<Node> CheckedSteps
        {
            get
            {
                List<Node> lst = new List<Node>();
                // Checked indices come in ascending order, so the result keeps the order given to
                // SetSteps.
                foreach (int i in lstSteps.CheckedIndices)
                {
                    lst.Add(m_Steps[i]);
                }
                return lst;
            }
        }

        /// <summary>
        /// 显示窗体：有编辑器服务时通过服务显示
        /// </summary>
        public DialogResult ShowWith(IServiceProvider provider)
        {
            System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
            if (provider != null)
            {
                edSvc = provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService)) as System.Windows.Forms.Design.IWindowsFormsEditorService;
            }
            return edSvc != null ? edSvc.ShowDialog(this) : this.ShowDialog();
        }
    }
}

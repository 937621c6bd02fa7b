/*
 * Provides a reusable grid dialog for editing a component-setting DataTable, plus a subclass that
 * edits a step's CtrolProperty. ShowTable binds a copy of the table and builds one column per
 * DataColumn. Setting columns become editable check boxes and the rest become read-only text. On
 * OK the base form commits pending edits and calls OnAccept. frmPropSet then wraps the edited copy
 * in a new CtrolProperty.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 控件设置表编辑窗体的基类：表格加确定、取消
    /// </summary>
    public class SettingGridForm : Form
    {
        protected DataGridView grid;
        /// <summary>
        /// Its DataSource is the copy made by ShowTable, which EditedTable reads back.
        /// </summary>
        protected BindingSource source;
        Button btnOK;
        Button btnCancel;

        public SettingGridForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.grid = new DataGridView();
            this.source = new BindingSource();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            // grid
            this.grid.Location = new Point(8, 8);
            this.grid.Size = new Size(576, 320);
            this.grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grid.AutoGenerateColumns = false;
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.RowHeadersVisible = false;
            this.grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.grid.DataSource = this.source;
            // btnOK
            this.btnOK.Text = "确定";
            this.btnOK.Location = new Point(428, 336);
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Click += new EventHandler(btnOK_Click);
            // btnCancel
            this.btnCancel.Text = "取消";
            this.btnCancel.Location = new Point(509, 336);
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            // form
            this.ClientSize = new Size(592, 368);
            this.Controls.Add(this.grid);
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
        /// 显示表的副本：设置列可编辑，其余只读，步骤编号隐藏
        /// </summary>
        protected void ShowTable(DataTable table, bool showStep)
        {
            // A null table shows a fresh empty setting table. Otherwise a copy is edited, so
            // Cancel leaves the caller's table untouched.
            DataTable dt = table == null ? DatabaseManager.CreateComponetSettingTable() : table.Copy();
            this.grid.Columns.Clear();
            foreach (DataColumn col in dt.Columns)
            {
                bool setting = Array.IndexOf(DatabaseManager.SettingColumns, col.ColumnName) >= 0;
                // The cast gives both branches of the conditional a common type.
                DataGridViewColumn gc = setting ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                gc.DataPropertyName = col.ColumnName;
                gc.Name = col.ColumnName;
                gc.HeaderText = col.Caption;
                gc.ReadOnly = !setting;
                // The step ID column is always hidden; the step name column shows only when
                // showStep is true.
                gc.Visible = col.ColumnName != DatabaseManager.StepID && (showStep || col.ColumnName != DatabaseManager.StepName);
                this.grid.Columns.Add(gc);
            }
            this.source.DataSource = dt;
        }

        /// <summary>
        /// 编辑后的表
        /// </summary>
        protected DataTable EditedTable
        {
            // Reflects the last cell edit only after the EndEdit calls in btnOK_Click.
            get { return (DataTable)this.source.DataSource; }
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited, then the current row, so OnAccept sees the final
            // value.
            this.grid.EndEdit();
            this.source.EndEdit();
            OnAccept();
        }

        /// <summary>
        /// 按确定时取回编辑结果
        /// </summary>
        protected virtual void OnAccept()
        {
        }
    }

    /// <summary>
    /// 步骤控件属性设置窗体
    /// </summary>
    public class frmPropSet : SettingGridForm
    {
        CtrolProperty m_PropTable;

        public frmPropSet()
        {
            this.Text = "控件属性";
        }

        /// <summary>
        /// 步骤的控件设置
        /// </summary>
        public CtrolProperty PropTable
        {
            get { return m_PropTable; }
            set
            {
                m_PropTable = value;
                // The step name column stays hidden here; a null value shows an empty setting
                // table.
                ShowTable(value == null ? null : value.PropTable, false);
            }
        }

        /// <summary>
        /// 步骤类型，其模板名显示在标题上
        /// </summary>
        public NodeType StepType
        {
            set
            {
                string[,] cfg = ProcessDefinition.Config.NodeConfig;
                int t = (int)value;
                // Values outside the table's rows fall back to the enum name instead of indexing
                // past the matrix; for example, value 3 shows row 3's template name.
                this.Text = "控件属性 - " + (t >= 0 && t < cfg.GetLength(0) ? cfg[t, 2] : value.ToString());
            }
        }

        protected override void OnAccept()
        {
            // A new object replaces m_PropTable, leaving the one passed in unchanged; read
            // PropTable after OK to get the result.
            CtrolProperty cp = new CtrolProperty(EditedTable);
            if (m_PropTable != null)
            {
                // YwComponents is not part of the grid, so it is carried over from the previous
                // settings.
                cp.YwComponents = m_PropTable.YwComponents;
            }
            m_PropTable = cp;
        }
    }
}

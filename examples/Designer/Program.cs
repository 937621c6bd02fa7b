/*
 * Hosts a Layer.Layer design surface in a form with a toolbox on the left, a PropertyGrid on the
 * right and a menu, and starts it from Main with a business ID and an operator name taken from the
 * command line. Each toolbox button sets the surface's DrawStyle to the button's own index in
 * m_Templates. Menu items call the surface's clear, open, save, picture, test and submit methods.
 * The surface's SelectedShapeChanged event pushes the current selection into the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Designer
{
    /// <summary>
    /// 示例宿主：承载流程设计控件，提供工具箱、属性窗口与菜单
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// 工具箱模板，顺序与控件的 imageList1 一致，下标即 DrawStyle
        /// </summary>
        static readonly string[] m_Templates = { "连线", "开始", "分支", "合并", "单步", "审批", "传阅", "通知",
            "全部应答", "各自应答", "条件应答", "投票", "计分", "内部子流程", "外部子流程", "结束" };

        Layer.Layer m_Layer;
        PropertyGrid m_Grid;

        public MainForm(Guid ywID, string operatorName)
        {
            Text = "流程设计";
            Size = new Size(1100, 720);

            m_Layer = new Layer.Layer();
            m_Layer.Dock = DockStyle.Fill;
            m_Layer.ywID = ywID;
            m_Layer.Operator = operatorName;
            m_Layer.SelectedShapeChanged += new Layer.Layer.SelectedShapeChangedEventHandler(Layer_SelectedShapeChanged);

            m_Grid = new PropertyGrid();
            m_Grid.Dock = DockStyle.Right;
            m_Grid.Width = 260;

            FlowLayoutPanel toolbox = new FlowLayoutPanel();
            toolbox.Dock = DockStyle.Left;
            toolbox.Width = 96;
            toolbox.FlowDirection = FlowDirection.TopDown;
            for (int i = 0; i < m_Templates.Length; i++)
            {
                Button button = new Button();
                button.Text = m_Templates[i];
                button.Width = 88;
                button.Tag = i;
                // The index is read back from Tag rather than captured from i, because a for-loop
                // variable is shared by every closure and would read m_Templates.Length after the
                // loop ends.
                button.Click += delegate(object sender, EventArgs e) { m_Layer.DrawStyle = (int)((Button)sender).Tag; };
                toolbox.Controls.Add(button);
            }

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("文件");
            file.DropDownItems.Add("新建", null, delegate { m_Layer.ClearWorkFlow(); });
            file.DropDownItems.Add("打开文件", null, delegate { m_Layer.OpenWorkFlow(string.Empty); });
            file.DropDownItems.Add("保存文件", null, delegate { m_Layer.SaveWorkFlow(string.Empty); });
            file.DropDownItems.Add("另存为图片", null, delegate { m_Layer.SaveAsPicture(string.Empty); });
            file.DropDownItems.Add("测试", null, delegate { m_Layer.TestWorkFlow(); });
            menu.Items.Add(file);
            ToolStripMenuItem service = new ToolStripMenuItem("流程服务");
            service.DropDownItems.Add("打开", null, delegate { m_Layer.OpenWorkFlow(); });
            service.DropDownItems.Add("保存", null, delegate { m_Layer.SaveWorkFlow(); });
            service.DropDownItems.Add("发布", null, delegate { m_Layer.SubmitWorkFlow(); });
            menu.Items.Add(service);

            // 宿主的业务控件，供步骤的控件属性设置
            Container business = new Container();
            // These controls are never added to the form; they exist only so that the Container's
            // Components collection can be handed to the surface.
            business.Add(new TextBox() { Name = "txtApplicant", Text = "申请人" });
            business.Add(new TextBox() { Name = "txtAmount", Text = "金额" });
            business.Add(new ComboBox() { Name = "cboDept", Text = "部门" });
            m_Layer.YwComponentCollection = business.Components;

            // The Fill control is added first because WinForms docks from the end of the
            // collection. The menu, toolbox and grid therefore claim their edges before m_Layer
            // fills what remains.
            Controls.Add(m_Layer);
            Controls.Add(m_Grid);
            Controls.Add(toolbox);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Load += delegate { m_Layer.ClearWorkFlow(); };
            // Clicking the surface gives it focus, so keyboard input after a click goes to it.
            m_Layer.MouseDown += delegate { m_Layer.Focus(); };
        }

        void Layer_SelectedShapeChanged(object sender, object selObj, string msg)
        {
            // A multi-selection arrives as object[] and goes to SelectedObjects. Anything else,
            // including null, goes to SelectedObject, and null empties the grid. msg is not used.
            if (selObj is object[])
            {
                m_Grid.SelectedObjects = (object[])selObj;
            }
            else
            {
                m_Grid.SelectedObject = selObj;
            }
        }

        /// <summary>
        /// 参数：[业务ID] [操作员]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // A malformed first argument makes new Guid throw FormatException. With no arguments,
            // the fixed Guid and "设计者" are used.
            Guid ywID = args.Length > 0 ? new Guid(args[0]) : new Guid("11111111-1111-1111-1111-111111111111");
            string operatorName = args.Length > 1 ? args[1] : "设计者";
            Application.Run(new MainForm(ywID, operatorName));
        }
    }
}

namespace Layer
{
    partial class Layer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Layer));
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ComponetSettingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.RefreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.UndoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RedoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.CopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.SelectAlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.CenteredHorizontalMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CenteredVerticalMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.HorizontalDistantMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.HorizontalEquidistantMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.HorizontalIncreaseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.HorizontalDegressMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.VerticalDistantMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.VerticalEquidistantMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.VerticalIncreaseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.VerticalDegressMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.ZoomOutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ZoomInMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ZoomComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.HistoryGrid = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.Export2Visio = new System.Windows.Forms.ToolStripMenuItem();
            this.IFVision = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.operateStack1 = new OperateStack.OperateStack();
            this.panel5 = new System.Windows.Forms.Panel();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.panel6 = new System.Windows.Forms.Panel();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.LookHistoryItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.OpenHistoryItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UseItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.CompareHistoryItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rulerV = new Canvas.RulerControl();
            this.rulerH = new Canvas.RulerControl();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.contextMenuStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem1.Text = "颜色属性";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem2.Text = "流转属性";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(22, 22);
            this.panel1.TabIndex = 2;
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.BackColor = System.Drawing.Color.SlateGray;
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Location = new System.Drawing.Point(22, 22);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(337, 204);
            this.panel2.TabIndex = 3;
            this.panel2.Scroll += new System.Windows.Forms.ScrollEventHandler(this.panel2_Scroll);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.pictureBox1);
            this.panel4.Controls.Add(this.panel3);
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(264, 175);
            this.panel4.TabIndex = 0;
            this.panel4.Paint += new System.Windows.Forms.PaintEventHandler(this.panel4_Paint);
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Location = new System.Drawing.Point(24, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(215, 171);
            this.panel3.TabIndex = 1;
            this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
            this.panel3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseMove);
            this.panel3.Click += new System.EventHandler(this.panel3_Click);
            this.panel3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseDown);
            this.panel3.Resize += new System.EventHandler(this.panel3_Resize);
            this.panel3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseUp);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ComponetSettingMenuItem,
            this.toolStripSeparator8,
            this.RefreshMenuItem,
            this.toolStripSeparator2,
            this.UndoMenuItem,
            this.RedoMenuItem,
            this.toolStripSeparator3,
            this.CopyMenuItem,
            this.PasteMenuItem,
            this.DeleteMenuItem,
            this.toolStripSeparator4,
            this.SelectAlMenuItem,
            this.toolStripSeparator5,
            this.CenteredHorizontalMenuItem,
            this.CenteredVerticalMenuItem,
            this.HorizontalDistantMenuItem,
            this.VerticalDistantMenuItem,
            this.toolStripSeparator6,
            this.ZoomOutMenuItem,
            this.ZoomInMenuItem,
            this.ZoomComboBox,
            this.toolStripSeparator7,
            this.HistoryGrid,
            this.toolStripMenuItem5,
            this.Export2Visio,
            this.IFVision});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(182, 451);
            this.contextMenuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip1_ItemClicked);
            // 
            // ComponetSettingMenuItem
            // 
            this.ComponetSettingMenuItem.Name = "ComponetSettingMenuItem";
            this.ComponetSettingMenuItem.Size = new System.Drawing.Size(181, 22);
            this.ComponetSettingMenuItem.Tag = "ComponetSetting";
            this.ComponetSettingMenuItem.Text = "控件属性";
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(178, 6);
            // 
            // RefreshMenuItem
            // 
            this.RefreshMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("RefreshMenuItem.Image")));
            this.RefreshMenuItem.Name = "RefreshMenuItem";
            this.RefreshMenuItem.Size = new System.Drawing.Size(181, 22);
            this.RefreshMenuItem.Tag = "Refresh";
            this.RefreshMenuItem.Text = "刷新";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(178, 6);
            // 
            // UndoMenuItem
            // 
            this.UndoMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("UndoMenuItem.Image")));
            this.UndoMenuItem.Name = "UndoMenuItem";
            this.UndoMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
            this.UndoMenuItem.Size = new System.Drawing.Size(181, 22);
            this.UndoMenuItem.Tag = "Undo";
            this.UndoMenuItem.Text = "撤消";
            // 
            // RedoMenuItem
            // 
            this.RedoMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("RedoMenuItem.Image")));
            this.RedoMenuItem.Name = "RedoMenuItem";
            this.RedoMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y)));
            this.RedoMenuItem.Size = new System.Drawing.Size(181, 22);
            this.RedoMenuItem.Tag = "Redo";
            this.RedoMenuItem.Text = "重复";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(178, 6);
            // 
            // CopyMenuItem
            // 
            this.CopyMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("CopyMenuItem.Image")));
            this.CopyMenuItem.Name = "CopyMenuItem";
            this.CopyMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.CopyMenuItem.Size = new System.Drawing.Size(181, 22);
            this.CopyMenuItem.Tag = "Copy";
            this.CopyMenuItem.Text = "复制";
            // 
            // PasteMenuItem
            // 
            this.PasteMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("PasteMenuItem.Image")));
            this.PasteMenuItem.Name = "PasteMenuItem";
            this.PasteMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.PasteMenuItem.Size = new System.Drawing.Size(181, 22);
            this.PasteMenuItem.Tag = "Paste";
            this.PasteMenuItem.Text = "粘贴";
            // 
            // DeleteMenuItem
            // 
            this.DeleteMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("DeleteMenuItem.Image")));
            this.DeleteMenuItem.Name = "DeleteMenuItem";
            this.DeleteMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.DeleteMenuItem.Size = new System.Drawing.Size(181, 22);
            this.DeleteMenuItem.Tag = "Delete";
            this.DeleteMenuItem.Text = "删除";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(178, 6);
            // 
            // SelectAlMenuItem
            // 
            this.SelectAlMenuItem.Name = "SelectAlMenuItem";
            this.SelectAlMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
            this.SelectAlMenuItem.Size = new System.Drawing.Size(181, 22);
            this.SelectAlMenuItem.Tag = "SelectAll";
            this.SelectAlMenuItem.Text = "全选";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(178, 6);
            // 
            // CenteredHorizontalMenuItem
            // 
            this.CenteredHorizontalMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("CenteredHorizontalMenuItem.Image")));
            this.CenteredHorizontalMenuItem.Name = "CenteredHorizontalMenuItem";
            this.CenteredHorizontalMenuItem.Size = new System.Drawing.Size(181, 22);
            this.CenteredHorizontalMenuItem.Tag = "Horizontal";
            this.CenteredHorizontalMenuItem.Text = "垂直居中对齐";
            // 
            // CenteredVerticalMenuItem
            // 
            this.CenteredVerticalMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("CenteredVerticalMenuItem.Image")));
            this.CenteredVerticalMenuItem.Name = "CenteredVerticalMenuItem";
            this.CenteredVerticalMenuItem.Size = new System.Drawing.Size(181, 22);
            this.CenteredVerticalMenuItem.Tag = "Vertical";
            this.CenteredVerticalMenuItem.Text = "水平居中对齐";
            // 
            // HorizontalDistantMenuItem
            // 
            this.HorizontalDistantMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.HorizontalEquidistantMenuItem,
            this.HorizontalIncreaseMenuItem,
            this.HorizontalDegressMenuItem});
            this.HorizontalDistantMenuItem.Name = "HorizontalDistantMenuItem";
            this.HorizontalDistantMenuItem.Size = new System.Drawing.Size(181, 22);
            this.HorizontalDistantMenuItem.Text = "水平间距";
            // 
            // HorizontalEquidistantMenuItem
            // 
            this.HorizontalEquidistantMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("HorizontalEquidistantMenuItem.Image")));
            this.HorizontalEquidistantMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HorizontalEquidistantMenuItem.Name = "HorizontalEquidistantMenuItem";
            this.HorizontalEquidistantMenuItem.Size = new System.Drawing.Size(122, 22);
            this.HorizontalEquidistantMenuItem.Tag = "Equidistant";
            this.HorizontalEquidistantMenuItem.Text = "相同间隔";
            this.HorizontalEquidistantMenuItem.Click += new System.EventHandler(this.HorizontalEquidistantMenuItem_Click);
            // 
            // HorizontalIncreaseMenuItem
            // 
            this.HorizontalIncreaseMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("HorizontalIncreaseMenuItem.Image")));
            this.HorizontalIncreaseMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HorizontalIncreaseMenuItem.Name = "HorizontalIncreaseMenuItem";
            this.HorizontalIncreaseMenuItem.Size = new System.Drawing.Size(122, 22);
            this.HorizontalIncreaseMenuItem.Text = "递增";
            this.HorizontalIncreaseMenuItem.Click += new System.EventHandler(this.HorizontalIncreaseMenuItem_Click);
            // 
            // HorizontalDegressMenuItem
            // 
            this.HorizontalDegressMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("HorizontalDegressMenuItem.Image")));
            this.HorizontalDegressMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HorizontalDegressMenuItem.Name = "HorizontalDegressMenuItem";
            this.HorizontalDegressMenuItem.Size = new System.Drawing.Size(122, 22);
            this.HorizontalDegressMenuItem.Text = "递减";
            this.HorizontalDegressMenuItem.Click += new System.EventHandler(this.HorizontalDegressMenuItem_Click);
            // 
            // VerticalDistantMenuItem
            // 
            this.VerticalDistantMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.VerticalEquidistantMenuItem,
            this.VerticalIncreaseMenuItem,
            this.VerticalDegressMenuItem});
            this.VerticalDistantMenuItem.Name = "VerticalDistantMenuItem";
            this.VerticalDistantMenuItem.Size = new System.Drawing.Size(181, 22);
            this.VerticalDistantMenuItem.Text = "垂直间距";
            // 
            // VerticalEquidistantMenuItem
            // 
            this.VerticalEquidistantMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("VerticalEquidistantMenuItem.Image")));
            this.VerticalEquidistantMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.VerticalEquidistantMenuItem.Name = "VerticalEquidistantMenuItem";
            this.VerticalEquidistantMenuItem.Size = new System.Drawing.Size(122, 22);
            this.VerticalEquidistantMenuItem.Text = "相同间隔";
            this.VerticalEquidistantMenuItem.Click += new System.EventHandler(this.VerticalEquidistantMenuItem_Click);
            // 
            // VerticalIncreaseMenuItem
            // 
            this.VerticalIncreaseMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("VerticalIncreaseMenuItem.Image")));
            this.VerticalIncreaseMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.VerticalIncreaseMenuItem.Name = "VerticalIncreaseMenuItem";
            this.VerticalIncreaseMenuItem.Size = new System.Drawing.Size(122, 22);
            this.VerticalIncreaseMenuItem.Text = "递增";
            this.VerticalIncreaseMenuItem.Click += new System.EventHandler(this.VerticalIncreaseMenuItem_Click);
            // 
            // VerticalDegressMenuItem
            // 
            this.VerticalDegressMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("VerticalDegressMenuItem.Image")));
            this.VerticalDegressMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.VerticalDegressMenuItem.Name = "VerticalDegressMenuItem";
            this.VerticalDegressMenuItem.Size = new System.Drawing.Size(122, 22);
            this.VerticalDegressMenuItem.Text = "递减";
            this.VerticalDegressMenuItem.Click += new System.EventHandler(this.VerticalDegressMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(178, 6);
            // 
            // ZoomOutMenuItem
            // 
            this.ZoomOutMenuItem.Name = "ZoomOutMenuItem";
            this.ZoomOutMenuItem.Size = new System.Drawing.Size(181, 22);
            this.ZoomOutMenuItem.Tag = "ZoomOut";
            this.ZoomOutMenuItem.Text = "放大画布";
            // 
            // ZoomInMenuItem
            // 
            this.ZoomInMenuItem.Name = "ZoomInMenuItem";
            this.ZoomInMenuItem.Size = new System.Drawing.Size(181, 22);
            this.ZoomInMenuItem.Tag = "ZoomIn";
            this.ZoomInMenuItem.Text = "缩小画布";
            // 
            // ZoomComboBox
            // 
            this.ZoomComboBox.Items.AddRange(new object[] {
            "50%",
            "75%",
            "100%",
            "125%",
            "150%",
            "200%"});
            this.ZoomComboBox.Name = "ZoomComboBox";
            this.ZoomComboBox.Size = new System.Drawing.Size(121, 21);
            this.ZoomComboBox.SelectedIndexChanged += new System.EventHandler(this.ZoomComboBox_SelectedIndexChanged);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(178, 6);
            // 
            // HistoryGrid
            // 
            this.HistoryGrid.Name = "HistoryGrid";
            this.HistoryGrid.Size = new System.Drawing.Size(181, 22);
            this.HistoryGrid.Text = "历史记录";
            this.HistoryGrid.Click += new System.EventHandler(this.HistoryGrid_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(178, 6);
            // 
            // Export2Visio
            // 
            this.Export2Visio.Name = "Export2Visio";
            this.Export2Visio.Size = new System.Drawing.Size(181, 22);
            this.Export2Visio.Text = "导出到Visio";
            this.Export2Visio.Click += new System.EventHandler(this.Export2Visio_Click);
            // 
            // IFVision
            // 
            this.IFVision.Name = "IFVision";
            this.IFVision.Size = new System.Drawing.Size(181, 22);
            this.IFVision.Text = "从Visio导入";
            this.IFVision.Click += new System.EventHandler(this.IFVision_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "连线");
            this.imageList1.Images.SetKeyName(1, "开始");
            this.imageList1.Images.SetKeyName(2, "分支");
            this.imageList1.Images.SetKeyName(3, "合并");
            this.imageList1.Images.SetKeyName(4, "单步");
            this.imageList1.Images.SetKeyName(5, "审批");
            this.imageList1.Images.SetKeyName(6, "传阅");
            this.imageList1.Images.SetKeyName(7, "通知");
            this.imageList1.Images.SetKeyName(8, "全部应答");
            this.imageList1.Images.SetKeyName(9, "各自应答");
            this.imageList1.Images.SetKeyName(10, "条件应答");
            this.imageList1.Images.SetKeyName(11, "投票");
            this.imageList1.Images.SetKeyName(12, "计分");
            this.imageList1.Images.SetKeyName(13, "内部子流程");
            this.imageList1.Images.SetKeyName(14, "外部子流程");
            this.imageList1.Images.SetKeyName(15, "结束");
            // 
            // operateStack1
            // 
            this.operateStack1.Redo = null;
            this.operateStack1.Undo = null;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.listView1);
            this.panel5.Controls.Add(this.panel6);
            this.panel5.Location = new System.Drawing.Point(159, 232);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(200, 191);
            this.panel5.TabIndex = 4;
            this.panel5.Visible = false;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader4,
            this.columnHeader3});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(0, 18);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(200, 173);
            this.listView1.TabIndex = 3;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            this.listView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseUp);
            this.listView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDown);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "用户";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "日期";
            this.columnHeader2.Width = 150;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "应用";
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "注释";
            this.columnHeader3.Width = 400;
            // 
            // panel6
            // 
            this.panel6.BackColor = System.Drawing.Color.Gainsboro;
            this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(200, 18);
            this.panel6.TabIndex = 1;
            this.panel6.Paint += new System.Windows.Forms.PaintEventHandler(this.panel6_Paint);
            this.panel6.Click += new System.EventHandler(this.panel6_Click);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LookHistoryItem,
            this.toolStripMenuItem3,
            this.OpenHistoryItem,
            this.UseItem,
            this.toolStripMenuItem4,
            this.CompareHistoryItem});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Size = new System.Drawing.Size(147, 104);
            // 
            // LookHistoryItem
            // 
            this.LookHistoryItem.Name = "LookHistoryItem";
            this.LookHistoryItem.Size = new System.Drawing.Size(146, 22);
            this.LookHistoryItem.Text = "查看";
            this.LookHistoryItem.Click += new System.EventHandler(this.LookHistoryItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(143, 6);
            // 
            // OpenHistoryItem
            // 
            this.OpenHistoryItem.Name = "OpenHistoryItem";
            this.OpenHistoryItem.Size = new System.Drawing.Size(146, 22);
            this.OpenHistoryItem.Text = "打开";
            this.OpenHistoryItem.Click += new System.EventHandler(this.OpenHistoryItem_Click);
            // 
            // UseItem
            // 
            this.UseItem.Name = "UseItem";
            this.UseItem.Size = new System.Drawing.Size(146, 22);
            this.UseItem.Text = "替换应用版本";
            this.UseItem.Click += new System.EventHandler(this.UseItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(143, 6);
            // 
            // CompareHistoryItem
            // 
            this.CompareHistoryItem.Name = "CompareHistoryItem";
            this.CompareHistoryItem.Size = new System.Drawing.Size(146, 22);
            this.CompareHistoryItem.Text = "比较";
            // 
            // rulerV
            // 
            this.rulerV.ActualSize = true;
            this.rulerV.DivisionMarkFactor = 5;
            this.rulerV.Divisions = 10;
            this.rulerV.ForeColor = System.Drawing.Color.Black;
            this.rulerV.Location = new System.Drawing.Point(0, 22);
            this.rulerV.MajorInterval = 1;
            this.rulerV.MiddleMarkFactor = 3;
            this.rulerV.MouseTrackingOn = false;
            this.rulerV.Name = "rulerV";
            this.rulerV.Orientation = Canvas.enumOrientation.orVertical;
            this.rulerV.RulerAlignment = Canvas.enumRulerAlignment.raBottomOrRight;
            this.rulerV.ScaleMode = Canvas.enumScaleMode.smCentimetres;
            this.rulerV.Size = new System.Drawing.Size(22, 248);
            this.rulerV.StartValue = -0.4;
            this.rulerV.TabIndex = 1;
            this.rulerV.Text = "rulerControl2";
            this.rulerV.VerticalNumbers = false;
            this.rulerV.ZoomFactor = 1;
            this.rulerV.MouseMove += new System.Windows.Forms.MouseEventHandler(this.rulerV_MouseMove);
            // 
            // rulerH
            // 
            this.rulerH.ActualSize = true;
            this.rulerH.DivisionMarkFactor = 5;
            this.rulerH.Divisions = 10;
            this.rulerH.ForeColor = System.Drawing.Color.Black;
            this.rulerH.Location = new System.Drawing.Point(0, 0);
            this.rulerH.MajorInterval = 1;
            this.rulerH.MiddleMarkFactor = 3;
            this.rulerH.MouseTrackingOn = false;
            this.rulerH.Name = "rulerH";
            this.rulerH.Orientation = Canvas.enumOrientation.orHorizontal;
            this.rulerH.RulerAlignment = Canvas.enumRulerAlignment.raBottomOrRight;
            this.rulerH.ScaleMode = Canvas.enumScaleMode.smCentimetres;
            this.rulerH.Size = new System.Drawing.Size(423, 22);
            this.rulerH.StartValue = -0.4;
            this.rulerH.TabIndex = 0;
            this.rulerH.Text = "rulerControl1";
            this.rulerH.VerticalNumbers = false;
            this.rulerH.ZoomFactor = 1;
            // 
            // Layer
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.rulerV);
            this.Controls.Add(this.rulerH);
            this.DoubleBuffered = true;
            this.Name = "Layer";
            this.Size = new System.Drawing.Size(425, 273);
            this.Load += new System.EventHandler(this.Layer_Load);
            this.SizeChanged += new System.EventHandler(this.Layer_SizeChanged);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private Canvas.RulerControl rulerH;
        private Canvas.RulerControl rulerV;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem CopyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PasteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DeleteMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolTip toolTip1;
        private OperateStack.OperateStack operateStack1;
        private System.Windows.Forms.ToolStripMenuItem UndoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RedoMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem SelectAlMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem CenteredHorizontalMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CenteredVerticalMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem ZoomOutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ZoomInMenuItem;
        private System.Windows.Forms.ToolStripComboBox ZoomComboBox;
        private System.Windows.Forms.ToolStripMenuItem HorizontalDistantMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VerticalDistantMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HorizontalEquidistantMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HorizontalIncreaseMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HorizontalDegressMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VerticalEquidistantMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VerticalIncreaseMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VerticalDegressMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem RefreshMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem HistoryGrid;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem LookHistoryItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem OpenHistoryItem;
        private System.Windows.Forms.ToolStripMenuItem UseItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem CompareHistoryItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem Export2Visio;
        private System.Windows.Forms.ToolStripMenuItem IFVision;
        private System.Windows.Forms.ToolStripMenuItem ComponetSettingMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}

/*
 * A WinForms user control that shows one history record: a header label with submitter, time and
 * comment text, and a Layer canvas loaded by version id. The canvas's selection changes are
 * re-raised through this control's own event. The header draws a cross that hides the control when
 * clicked. Mouse down, move and up on the control, the header or the label drag the control, and
 * m_mouseDown and m_move carry the drag state between those three handlers.
 */
namespace ShowHistory
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class ShowHistory : UserControl
    {
        private IContainer components;
        /// <summary>
        /// Press point in the coordinates of whichever control raised MouseDown.
        /// </summary>
        private Point m_mouseDown;
        /// <summary>
        /// True from MouseDown until MouseUp; MouseMove does nothing while it is false.
        /// </summary>
        private bool m_move;
        private Panel panel1;
        private Panel panel2;
        private Label label1;
        private Layer.Layer layer1;
        public event SelectedShapeChanged_HistoryEventHandler SelectedShapeChanged;

        /// <summary>
        /// Reads the Operator, SysDate, Description, ywid and versionid columns. A ywid that is not
        /// a Guid string makes the Guid constructor throw. If OpenWorkFlowFromDb returns false, a
        /// message box is shown but the label text is kept.
        /// </summary>
        public DataRow DataSource
        {
            set
            {
                this.label1.Text = "提交人:" + value["Operator"].ToString();
                this.label1.Text = this.label1.Text + " 提交时间:" + value["SysDate"].ToString();
                this.label1.Text = this.label1.Text + " 注释:" + value["Description"].ToString();
                this.layer1.ywID = new Guid(value["ywid"].ToString());
                if (!this.layer1.OpenWorkFlowFromDb(value["versionid"].ToString()))
                {
                    MessageBox.Show("加载失败");
                }
            }
        }

        public ComponentCollection Components
        {
            set
            {
                // Write-only; the collection is passed straight to the canvas.
                this.layer1.YwComponentCollection = value;
            }
        }

        public ShowHistory()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.layer1 = new Layer.Layer();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            base.SuspendLayout();
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(0x17a, 0x18);
            this.panel1.TabIndex = 1;
            this.panel1.Click += new System.EventHandler(this.panel1_Click);
            this.panel1.MouseDown += new MouseEventHandler(this.ShowHistory_MouseDown);
            this.panel1.MouseMove += new MouseEventHandler(this.ShowHistory_MouseMove);
            this.panel1.Paint += new PaintEventHandler(this.panel1_Paint);
            this.panel1.MouseUp += new MouseEventHandler(this.ShowHistory_MouseUp);
            this.label1.AutoEllipsis = true;
            this.label1.Location = new System.Drawing.Point(6, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0x148, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.MouseDown += new MouseEventHandler(this.ShowHistory_MouseDown);
            this.label1.MouseMove += new MouseEventHandler(this.ShowHistory_MouseMove);
            this.label1.MouseUp += new MouseEventHandler(this.ShowHistory_MouseUp);
            this.panel2.Controls.Add(this.layer1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0x18);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(0x17a, 0x14b);
            this.panel2.TabIndex = 2;
            this.layer1.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.layer1.BackColor = System.Drawing.Color.White;
            this.layer1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.layer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.layer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layer1.DrawStyle = -1;
            this.layer1.Location = new System.Drawing.Point(0, 0);
            this.layer1.Name = "layer1";
            this.layer1.Operator = null;
            this.layer1.SelectedObject = null;
            this.layer1.Size = new System.Drawing.Size(0x17a, 0x14b);
            this.layer1.TabIndex = 1;
            this.layer1.TestBatchNo = new Guid("00000000-0000-0000-0000-000000000000");
            this.layer1.ywID = new Guid("00000000-0000-0000-0000-000000000000");
            this.layer1.ywVer = null;
            this.layer1.SelectedShapeChanged += new Layer.Layer.SelectedShapeChangedEventHandler(this.layer1_SelectedShapeChanged);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.AutoScroll = true;
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.panel1);
            base.Name = "ShowHistory";
            base.Size = new System.Drawing.Size(0x17a, 0x163);
            base.Load += new EventHandler(this.ShowHistory_Load);
            base.MouseDown += new MouseEventHandler(this.ShowHistory_MouseDown);
            base.MouseMove += new MouseEventHandler(this.ShowHistory_MouseMove);
            base.MouseUp += new MouseEventHandler(this.ShowHistory_MouseUp);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private void layer1_SelectedShapeChanged(object sender, object selObj, string msg)
        {
            // Forwards the canvas's selection with this control, not the canvas, as sender.
            this.OnSelectedShapeChanged(selObj, msg);
        }

        private void panel1_Click(object sender, EventArgs e)
        {
            Point pt = Control.MousePosition;
            pt = (sender as Panel).PointToClient(pt);
            // A 10x10 hit box starting 30 px left of the right edge and 7 px down, which is the
            // top-left of the cross drawn in panel1_Paint. Left and Top are zero for this
            // top-docked panel, so they line up with the client point.
            Region region = new Region(new Rectangle(new Point(((sender as Panel).Left + (sender as Panel).Width) - 30, (sender as Panel).Top + 7), new Size(10, 10)));
            if (region.IsVisible(pt))
            {
                base.Visible = false;
            }
            region.Dispose();
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            Pen pen = new Pen(Color.Black);
            // Two diagonals spanning x from Width-30 to Width-20 and y from 7 to Height-7; for a
            // width of 400 that is x 370 to 380.
            e.Graphics.DrawLine(pen, new Point(((sender as Panel).Left + (sender as Panel).Width) - 30, (sender as Panel).Top + 7), new Point(((sender as Panel).Left + (sender as Panel).Width) - 20, ((sender as Panel).Top + (sender as Panel).Height) - 7));
            e.Graphics.DrawLine(pen, new Point(((sender as Panel).Left + (sender as Panel).Width) - 20, (sender as Panel).Top + 7), new Point(((sender as Panel).Left + (sender as Panel).Width) - 30, ((sender as Panel).Top + (sender as Panel).Height) - 7));
            pen.Dispose();
        }

        protected void OnSelectedShapeChanged(object selObj, string msg)
        {
            // Raised only when there are subscribers.
            if (this.SelectedShapeChanged != null)
            {
                this.SelectedShapeChanged(this, selObj, msg);
            }
        }

        private void ShowHistory_Load(object sender, EventArgs e)
        {
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.BackColor = Color.DarkGray;
        }

        private void ShowHistory_MouseDown(object sender, MouseEventArgs e)
        {
            this.m_mouseDown = e.Location;
            this.m_move = true;
        }

        private void ShowHistory_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.m_move)
            {
                // The control moves with the canvas contents, so e stays relative to it. Each step
                // adds the cursor's offset from the press point and clamps X and Y at 0. Example:
                // Location (10,20), press (5,5), move to (2,30) gives (7,45); a move to (-8,30)
                // gives (0,45).
                if ((this.Location.Y + (e.Y - this.m_mouseDown.Y)) <= 0)
                {
                    if ((this.Location.X + (e.X - this.m_mouseDown.X)) <= 0)
                    {
                        this.Location = new Point(0, 0);
                    }
                    else
                    {
                        this.Location = new Point(this.Location.X + (e.X - this.m_mouseDown.X), 0);
                    }
                }
                else if ((this.Location.X + (e.X - this.m_mouseDown.X)) <= 0)
                {
                    if ((this.Location.Y + (e.Y - this.m_mouseDown.Y)) <= 0)
                    {
                        this.Location = new Point(0, 0);
                    }
                    else
                    {
                        this.Location = new Point(0, this.Location.Y + (e.Y - this.m_mouseDown.Y));
                    }
                }
                else
                {
                    this.Location = new Point(this.Location.X + (e.X - this.m_mouseDown.X), this.Location.Y + (e.Y - this.m_mouseDown.Y));
                }
            }
        }

        private void ShowHistory_MouseUp(object sender, MouseEventArgs e)
        {
            this.m_move = false;
        }

        /// <summary>
        /// Same parameters as the canvas's SelectedShapeChangedEventHandler, so the forwarded
        /// values pass through unchanged.
        /// </summary>
        public delegate void SelectedShapeChanged_HistoryEventHandler(object sender, object selObj, string msg);
    }
}

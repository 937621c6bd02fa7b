/*
 * Drives the Layer designer control through LayerTestHost the way a user or host would: keys,
 * clicks, drags, context-menu items and private handlers called by name. Each test then checks the
 * flow model, the control's properties or the pixels drawn on panel3. The tests cover delete with
 * undo and redo, align and distribute, zoom and canvas settings, label dragging, files and
 * pictures, the changed flag and read-only mode. They also cover the history panel, fill colours
 * set through a property grid, and step control settings. Tests that need the service use the URL
 * set by FlowServiceFixture.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WorkFlowDefinition;
using Xunit;

// 控件测试共用 X11 修饰键表，流程服务地址是静态的：测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// 编辑操作（删除与撤销、对齐、缩放与画布、标签、文件、修改标志）：经 Layer 控件的公开成员和它自己的处理程序
    /// </summary>
    public class LayerJobTests : IClassFixture<FlowServiceFixture>
    {
        /// <summary>
        /// Copied from GlobalVars, which FlowServiceFixture set when it started the service.
        /// </summary>
        readonly string m_FlowUrl;

        public LayerJobTests(FlowServiceFixture service)
        {
            m_FlowUrl = GlobalVars.m_FlowUrl;
        }

        /// <summary>
        /// Gives the ids of the nodes joined at the line's begin and end, as held in the flow's
        /// relation for that line. Guid.Empty marks an end that is not joined.
        /// </summary>
        static Guid[] Joints(LayerTestHost h, Guid line)
        {
            return h.Pd.GraphRelation[line].GetLineJoints(line);
        }

        /// <summary>
        /// Calls the context menu's ItemClicked handler directly with the item whose Tag equals
        /// tag, so the menu never has to be shown. First throws if no item carries that tag.
        /// </summary>
        static void Menu(LayerTestHost h, string tag)
        {
            ContextMenuStrip menu = (ContextMenuStrip)h.Get("contextMenuStrip1");
            h.Call("contextMenuStrip1_ItemClicked", menu, new ToolStripItemClickedEventArgs(menu.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == tag)));
        }

        /// <summary>
        /// 画布上 r 内与画布背景色不同的像素数
        /// </summary>
        static int Ink(LayerTestHost h, Rectangle r)
        {
            Panel p = (Panel)h.Get("panel3");
            using (Bitmap bmp = new Bitmap(p.Width, p.Height))
            {
                // The panel is rendered as it would appear on screen; r must lie inside the panel,
                // or GetPixel throws.
                p.DrawToBitmap(bmp, new Rectangle(Point.Empty, p.Size));
                int n = 0;
                for (int x = r.Left; x < r.Right; x++)
                {
                    for (int y = r.Top; y < r.Bottom; y++)
                    {
                        n += bmp.GetPixel(x, y).ToArgb() == p.BackColor.ToArgb() ? 0 : 1;
                    }
                }
                return n;
            }
        }

        [Fact]
        public void Delete_UndoAndRedo()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                BaseShape start = h.Of(NodeType.FreeSend);
                BaseShape step = h.Draw(4, new Point(60, 200));
                Line l = h.Connect(start, step);
                // Clicking the center selects the step, so Delete removes it. The line is expected
                // to stay, with its end unjoined, and the start node's transition list is expected
                // to be emptied.
                h.Click(step.Center);

                Assert.True(h.Key(Keys.Delete));
                Assert.False(h.Pd.GraphElement.ContainsKey(step.NodeID));
                Assert.Equal(new[] { start.NodeID, Guid.Empty }, Joints(h, l.NodeID));
                Assert.Empty(((RealNode)h.Pd.GraphNode[start.NodeID]).TransitionList.Nodes);

                // Ctrl+Z is expected to bring the step back at its old location, rejoin the line
                // and restore the step's InCount to 1.
                Assert.True(h.Key(Keys.Control | Keys.Z));
                Assert.Equal(new[] { start.NodeID, step.NodeID }, Joints(h, l.NodeID));
                Assert.Equal(1, h.El(step.NodeID).InCount);
                Assert.Equal(step.Location, h.El(step.NodeID).Location);

                // 重做删去选中的步骤后，宿主显示的是画布而不是已删去的步骤
                object shown = null;
                h.Layer.SelectedShapeChanged += (s, o, m) => shown = o;
                // The step restored by undo is selected before Redo deletes it. The host must then
                // be shown m_DrawCanvas, and the line's OutCount, which counts its joined end,
                // must drop to 0.
                h.Click(step.Center);
                Menu(h, "Redo");
                Assert.False(h.Pd.GraphElement.ContainsKey(step.NodeID));
                Assert.Equal(0, h.El(l.NodeID).OutCount);
                Assert.Same(h.Get("m_DrawCanvas"), shown);
            }
        }

        [Fact]
        public void AlignAndDistribute_FromTheContextMenu()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                Guid a = h.Draw(4, new Point(60, 200)).NodeID, b = h.Draw(5, new Point(260, 260)).NodeID, c = h.Draw(6, new Point(160, 420)).NodeID;
                // Clicking a and then Ctrl-clicking b and c selects all three.
                h.Click(h.El(a).Center);
                h.Click(h.El(b).Center, Keys.Control);
                h.Click(h.El(c).Center, Keys.Control);

                ContextMenuStrip menu = (ContextMenuStrip)h.Get("contextMenuStrip1");
                // The enabled state of the menu items is read while the right-click menu is open
                // and asserted only after Close, so the menu is closed even if the assertion
                // fails.
                h.Down(h.El(c).Center, MouseButtons.Right);
                h.Up(h.El(c).Center, MouseButtons.Right);
                bool enabled = menu.Items["CenteredHorizontalMenuItem"].Enabled && ((ToolStripMenuItem)menu.Items["VerticalDistantMenuItem"]).DropDownItems["VerticalEquidistantMenuItem"].Enabled;
                menu.Close();
                Assert.True(enabled);

                // Horizontal is expected to put the centers of b and c on a's center x. Vertical
                // equidistant then leaves equal gaps between the y of the three centers in the
                // order a, b, c.
                Menu(h, "Horizontal");
                Assert.Equal(new[] { h.El(a).Center.X, h.El(a).Center.X }, new[] { h.El(b).Center.X, h.El(c).Center.X });
                h.Call("VerticalEquidistantMenuItem_Click", menu, EventArgs.Empty);
                Assert.Equal(h.El(c).Center.Y - h.El(b).Center.Y, h.El(b).Center.Y - h.El(a).Center.Y);
                // All three nodes listed by the control are expected to share the
                // DisplayLocation.X of a's node in the flow model.
                Assert.Equal(3, h.Layer.WorkFlowElements.OfType<Node>().Count(n => n.DisplayLocation.X == h.Pd.GraphNode[a].DisplayLocation.X));
            }
        }

        [Fact]
        public void Zoom_CanvasProperties_AndLineCrossings()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                object shown = null;
                h.Layer.SelectedShapeChanged += (s, o, m) => shown = o;
                // Clicking empty canvas at (10,300) makes the control report its DrawCanvas
                // object, whose properties are then changed directly.
                h.Click(new Point(10, 300));
                global::Layer.DrawCanvas dc = Assert.IsType<global::Layer.DrawCanvas>(shown);
                Panel p3 = (Panel)h.Get("panel3");
                ToolStripComboBox zoom = (ToolStripComboBox)h.Get("ZoomComboBox");

                // 缩放：画布按比例放大，鼠标按比例命中
                zoom.SelectedIndex = zoom.Items.IndexOf("150%");
                Assert.Equal(1.5f, dc.Scale);
                Assert.Equal(dc.Width * 3 / 2, p3.Width);
                BaseShape end = h.Of(NodeType.Completed);
                h.Click(new Point(end.Center.X * 3 / 2, end.Center.Y * 3 / 2));
                Assert.Same(h.Pd.GraphNode[end.NodeID], h.Layer.SelectedObject);

                // 标尺单位的尺寸与缩放无关
                dc.RulerSize = new Size(2000, 1500);
                Size zoomed = dc.Size;
                zoom.SelectedIndex = zoom.Items.IndexOf("100%");
                dc.RulerSize = new Size(2000, 1500);
                Assert.InRange(zoomed.Width - dc.Size.Width, -1, 1);
                Assert.InRange(zoomed.Height - dc.Size.Height, -1, 1);
                Assert.Equal(dc.Size, p3.Size);

                // Canvas BackColor and Orientation are expected to reach panel3 at once;
                // Horizontal swaps the width and height.
                dc.BackColor = Color.LightYellow;
                Assert.Equal(Color.LightYellow, p3.BackColor);
                Size size = dc.Size;
                dc.Orientation = Orientation.Horizontal;
                Assert.Equal(new Size(size.Height, size.Width), p3.Size);

                // 后画的线在交叉处跨越：交点右侧的线段断开
                h.Draw(0, new Point(100, 150));
                Line cross = (Line)h.Draw(0, new Point(60, 170));
                h.Drag(cross.EndPoint, new Point(160, 170));
                // The second line is dragged to end at (160,170), across the first. The 2 by 5
                // pixel rectangle at (102,168) is expected to be blank while crossings are jumped
                // and to get ink once IsLineCross is off.
                Rectangle gap = new Rectangle(102, 168, 2, 5);
                Assert.Equal(0, Ink(h, gap));
                dc.IsLineCross = false;
                Assert.NotEqual(0, Ink(h, gap));
            }
        }

        [Fact]
        public void LabelDrag_MovesTheLineText()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                Line l = (Line)h.Draw(0, new Point(100, 150));
                l.Text = "条件";
                Point t = l.TextLocation, p = Point.Add(t, new Size(3, 3));

                // The press lands 3 pixels inside the label, and the move reaches (40,60) in two
                // steps. Only TextLocation is expected to move by the full drag, while BeginPoint
                // stays at (100,150), showing that the press started a label drag and not a line
                // move.
                h.Down(p);
                h.Move(Point.Add(p, new Size(20, 30)));
                h.Move(Point.Add(p, new Size(40, 60)));
                h.Up(Point.Add(p, new Size(40, 60)));

                Assert.Equal(Point.Add(t, new Size(40, 60)), ((Line)h.El(l.NodeID)).TextLocation);
                Assert.Equal(new Point(100, 150), ((Line)h.El(l.NodeID)).BeginPoint);
            }
        }

        [Fact]
        public void SaveAndOpenFile_SaveAsPicture()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), pic = Path.ChangeExtension(file, ".bmp");
                BaseShape start = h.Of(NodeType.FreeSend);
                BaseShape step = h.Draw(4, new Point(60, 200));
                Line l = h.Connect(start, step);
                ((Line)h.El(l.NodeID)).TextLocation = new Point(200, 120);
                global::Layer.DrawCanvas dc = (global::Layer.DrawCanvas)h.Get("m_DrawCanvas");
                dc.BackColor = Color.LightYellow;
                // A free-flow node with the undefined type 999 is put on the canvas so the test
                // can check that ClearWorkFlow does not keep it.
                dc.FreeSet.FreeNode = new Node[] { new RealNode(h.Pd, Guid.NewGuid(), "free", (NodeType)999) };
                Guid[] ids = h.Pd.GraphElement.Keys.ToArray();
                try
                {
                    // The canvas is set back to white and the flow cleared after saving, so the
                    // later checks can pass only if the file and the picture restore what was
                    // saved.
                    Assert.True(h.Layer.SaveWorkFlow(file));
                    h.Layer.SaveAsPicture(pic);
                    dc.BackColor = Color.White;
                    h.Layer.ClearWorkFlow();
                    // A new flow is expected to hold exactly two elements.
                    Assert.Equal(2, h.Pd.GraphElement.Count);
                    Assert.False(dc.FreeSet.HasFreeSet);   // 新建的流程不带上一个流程的自由流程

                    Assert.True(h.Layer.OpenWorkFlow(file));
                    // Reopening must give the same element ids in the same order, along with the
                    // step's location, both joints and their counts, the label location, the step
                    // type and the canvas colour.
                    Assert.Equal(ids, h.Pd.GraphElement.Keys.ToArray());
                    Assert.Equal(step.Location, h.El(step.NodeID).Location);
                    Assert.Equal(new[] { start.NodeID, step.NodeID }, Joints(h, l.NodeID));
                    Assert.Equal(new[] { 1, 1 }, new[] { h.El(start.NodeID).OutCount, h.El(step.NodeID).InCount });
                    Assert.Equal(new Point(200, 120), ((Line)h.El(l.NodeID)).TextLocation);
                    Assert.Equal(NodeType.Task, h.Pd.GraphNode[step.NodeID].StepType);
                    Assert.Equal(Color.LightYellow.ToArgb(), dc.BackColor.ToArgb());

                    // The picture is expected to have panel3's size, the canvas colour at (5,5),
                    // and ink 30 pixels left of the step's center.
                    using (Bitmap bmp = new Bitmap(pic))
                    {
                        Assert.Equal(((Panel)h.Get("panel3")).Size, bmp.Size);
                        Assert.Equal(Color.LightYellow.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
                        Assert.NotEqual(Color.LightYellow.ToArgb(), bmp.GetPixel(step.Center.X - 30, step.Center.Y).ToArgb());
                    }
                }
                finally
                {
                    File.Delete(file);
                    File.Delete(pic);
                }
            }
        }

        [Fact]
        public void IsChanged_ReadOnly_AndOpeningABusinessWithNoDesign()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                // Url and ywID point the control at the service and at a new business. An unsaved
                // flow counts as changed, and a save to the service is expected to clear the flag.
                h.Layer.Url = m_FlowUrl;
                h.Layer.ywID = Guid.NewGuid();
                Assert.True(h.Layer.IsChanged);
                Assert.True(h.Layer.SaveWorkFlow());
                Assert.False(h.Layer.IsChanged);

                h.Draw(4, new Point(60, 200));
                Assert.True(h.Layer.IsChanged);
                // Undoing the only edit made since the save is expected to clear IsChanged, and a
                // canvas colour change alone is expected to set it.
                Assert.True(h.Key(Keys.Control | Keys.Z));
                Assert.False(h.Layer.IsChanged);
                ((global::Layer.DrawCanvas)h.Get("m_DrawCanvas")).BackColor = Color.Red;
                Assert.True(h.Layer.IsChanged);

                Panel p3 = (Panel)h.Get("panel3");
                // ReadOnly is expected to disable panel3 and, when turned off, enable it again.
                h.Layer.ReadOnly = true;
                Assert.False(p3.Enabled);
                h.Layer.ReadOnly = false;
                Assert.True(p3.Enabled);

                // 尚无设计的业务打开为新流程，不带上一个流程的自由流程
                global::Layer.DrawCanvas dc = (global::Layer.DrawCanvas)h.Get("m_DrawCanvas");
                dc.FreeSet.FreeNode = new Node[] { new RealNode(h.Pd, Guid.NewGuid(), "free", (NodeType)999) };
                h.Layer.ywID = Guid.NewGuid();
                Assert.True(h.Layer.OpenWorkFlow());
                Assert.False(dc.FreeSet.HasFreeSet);
            }
        }

        [Fact]
        public void OpeningAFileThatIsNotAFlow_KeepsTheFlowSelectionAndUndo()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                BaseShape step = h.Draw(4, new Point(60, 200));
                Guid[] ids = h.Pd.GraphElement.Keys.ToArray();
                // 不是 XML 的文件，以及不是流程的 XML 文件
                foreach (string text in new[] { "not a flow", "<root><item><x>1</x></item></root>" })
                {
                    string file = Path.GetTempFileName();
                    File.WriteAllText(file, text);
                    bool told = false;
                    // Answer replies OK to the next dialog the control shows; told records that a
                    // dialog was actually shown.
                    LayerTestHost.Answer(f => { told = true; return DialogResult.OK; });
                    try
                    {
                        Assert.False(h.Layer.OpenWorkFlow(file));
                    }
                    finally
                    {
                        File.Delete(file);
                    }
                    Assert.True(told);
                    // The element ids, the selected step and the undo entry left by the Draw above
                    // must all survive the failed open.
                    Assert.Equal(ids, h.Pd.GraphElement.Keys.ToArray());
                    Assert.Same(h.Pd.GraphNode[step.NodeID], h.Layer.SelectedObject);
                    Assert.False(h.Pd.IsStackEmpty(StackType.Undo));
                }
            }
        }

        [Fact]
        public void OpeningAFlowWithOtherTypesInItsBinaryProperties_IsRefused()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                h.Connect(h.Of(NodeType.FreeSend), h.Draw(4, new Point(60, 200)));
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
                // other holds a BinaryFormatter stream of a StringBuilder, which is put into the
                // saved XML in place of a property's own binary value.
                MemoryStream other = new MemoryStream();
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(other, new System.Text.StringBuilder("x"));
                try
                {
                    Assert.True(h.Layer.SaveWorkFlow(file));
                    string xml = File.ReadAllText(file);
                    // 线的端点由 WorkFlowManager 读，步骤的转移列表由 ProcessDefinition 读
                    foreach (string name in new[] { "EndPoints", "TransitionList" })
                    {
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        doc.LoadXml(xml);
                        // Each pass starts again from the saved xml and replaces the first element
                        // with that name. LoadFromFile is expected to throw SerializationException
                        // for line end points as well as for transition lists.
                        doc.SelectSingleNode("//" + name).InnerText = Convert.ToBase64String(other.ToArray());
                        doc.Save(file);
                        Assert.Throws<System.Runtime.Serialization.SerializationException>(() => h.Pd.LoadFromFile(file));
                    }
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void HistoryPanel_RisesFromTheControlsOwnBottomEdge_AndOpensAVersionUnderItsWatermark()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                // 宿主把控件放在菜单之下、工具箱右侧
                h.Layer.Dock = DockStyle.None;
                // The control is placed away from the form's origin, so panel5's expected bounds,
                // the bottom 100 pixels of the control's client area, can be told apart from
                // bounds taken from the form.
                h.Layer.SetBounds(96, 28, 700, 500);
                h.Layer.Url = m_FlowUrl;
                h.Layer.ywID = Guid.NewGuid();
                // Two submits for the new ywID give the two rows expected in listView1.
                h.Pd.Submit();
                h.Pd.Submit();

                ((ToolStripMenuItem)h.Get("HistoryGrid")).PerformClick();
                Size client = h.Layer.ClientSize;
                Assert.Equal(new Rectangle(0, client.Height - 100, client.Width, 100), ((Panel)h.Get("panel5")).Bounds);
                Assert.Equal(2, ((ListView)h.Get("listView1")).Items.Count);

                // 打开一个版本（新画的步骤还选着）：画出历史水印和流程（工作目录不可写也一样），
                // 右键菜单照常弹出；版本列表里不选任何行时流程照样画出；新建流程后不再有水印
                ListView list = (ListView)h.Get("listView1");
                // The first version is selected, and a step is then drawn so that it is still
                // selected when that version opens.
                list.Items[0].Selected = true;
                h.Draw(4, new Point(300, 400));
                Rectangle empty = new Rectangle(400, 150, 100, 100), start = h.Of(NodeType.FreeSend).ShapeRealBounds;
                string cwd = Environment.CurrentDirectory;
                Environment.CurrentDirectory = "/proc";
                try
                {
                    // empty is a 100-pixel square away from the nodes, and start covers the start
                    // node. Ink in each shows that both the watermark and the opened flow were
                    // drawn.
                    h.Call("OpenHistoryItem_Click", null, EventArgs.Empty);
                    Assert.NotEqual(0, Ink(h, empty));
                    Assert.NotEqual(0, Ink(h, start));
                }
                finally
                {
                    Environment.CurrentDirectory = cwd;
                }
                // The right click must still open the menu, which is closed straight away.
                // Deselecting the row must not clear the drawing, and ClearWorkFlow must leave the
                // empty square blank.
                h.Down(new Point(600, 300), MouseButtons.Right);
                ((ContextMenuStrip)h.Get("contextMenuStrip1")).Close();
                list.Items[0].Selected = false;
                Assert.NotEqual(0, Ink(h, start));
                h.Layer.ClearWorkFlow();
                Assert.Equal(0, Ink(h, empty));
            }
        }

        /// <summary>
        /// 单击步骤，在宿主的属性表中展开填充色并选一种颜色（属性表项自己的 SetValue，与用户选色相同）
        /// </summary>
        static void SetFill(LayerTestHost h, PropertyGrid grid, Guid step, string name, Color c)
        {
            h.Click(h.El(step).Center);
            // Climbs from the selected item to the grid's root, then searches every category for
            // GraphColor.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            GridItem fill = root.GridItems.Cast<GridItem>().SelectMany(cat => cat.GridItems.Cast<GridItem>()).First(i => i.PropertyDescriptor.Name == "GraphColor");
            fill.Expanded = true;
            GridItem item = fill.GridItems.Cast<GridItem>().First(i => i.PropertyDescriptor.Name == name);
            // SetValue is looked up by reflection, public or not, with an object and a
            // by-reference string, and called with the colour and a null string.
            Type[] args = { typeof(object), typeof(string).MakeByRefType() };
            item.GetType().GetMethod("SetValue", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args, null).Invoke(item, new object[] { c, null });
        }

        [Fact]
        public void FillColorSetInTheGrid_ReachesTheStepOfAnOpenedFlow_AndAfterUndo()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Right };
                h.Form.Controls.Add(grid);
                h.Layer.SelectedShapeChanged += (s, o, m) => grid.SelectedObject = o;
                Guid step = h.Draw(4, new Point(60, 200)).NodeID;
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
                try
                {
                    // Saving and reopening replaces the step with the one read from the file,
                    // which is the object the fill colour must reach.
                    Assert.True(h.Layer.SaveWorkFlow(file));
                    Assert.True(h.Layer.OpenWorkFlow(file));
                }
                finally
                {
                    File.Delete(file);
                }

                // The drag is an undoable move, so the Ctrl+Z below restores the step as it was
                // when opened.
                h.Drag(h.El(step).Center, Point.Add(h.El(step).Center, new Size(40, 0)));
                SetFill(h, grid, step, "EndColor", Color.Yellow);
                Assert.Equal(Color.Yellow, ((Shape)h.El(step)).GraphColor.EndColor);

                // 撤销恢复的（打开时的）步骤同样；撤销后属性表显示画布，不再留着撤销前的步骤对象
                Assert.True(h.Key(Keys.Control | Keys.Z));
                // After undo the grid must show the canvas, so it no longer edits the step object
                // from before the undo.
                Assert.Same(h.Get("m_DrawCanvas"), grid.SelectedObject);
                SetFill(h, grid, step, "BeginColor", Color.Red);
                Assert.Equal(Color.Red, ((Shape)h.El(step)).GraphColor.BeginColor);

                // 新建后属性表同样显示画布
                h.Layer.ClearWorkFlow();
                Assert.Same(h.Get("m_DrawCanvas"), grid.SelectedObject);
            }
        }

        [Fact]
        public void StepControlSettings_ListTheHostsControls_AndKeepTheEdits()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                // The two controls in business are handed to the control as the host's components,
                // and the settings dialog is expected to list them by name in that order.
                Container business = new Container();
                business.Add(new TextBox { Name = "txtApplicant" });
                business.Add(new ComboBox { Name = "cboDept" });
                h.Layer.YwComponentCollection = business.Components;
                Guid step = h.Draw(4, new Point(60, 200)).NodeID;

                string[] listed = null;
                // Answers the settings dialog. It reads the table behind its only DataGridView,
                // records the control names, sets Required for cboDept and clicks the accept
                // button before returning OK.
                LayerTestHost.Answer(f =>
                {
                    DataTable dt = (DataTable)((BindingSource)f.Controls.OfType<DataGridView>().Single().DataSource).DataSource;
                    listed = dt.Rows.Cast<DataRow>().Select(r => (string)r["CtrlName"]).ToArray();
                    foreach (DataRow r in dt.Select("CtrlName = 'cboDept'"))
                    {
                        r["Required"] = true;
                    }
                    ((Button)f.AcceptButton).PerformClick();
                    return DialogResult.OK;
                });
                Menu(h, "ComponetSetting");
                Assert.Equal(new[] { "txtApplicant", "cboDept" }, listed);
                // The step's PropTable is expected to keep Required false for txtApplicant and
                // true for cboDept.
                DataTable kept = ((RealNode)h.Pd.GraphNode[step]).PropSetting.PropTable;
                Assert.Equal(new[] { false, true }, kept.Rows.Cast<DataRow>().Select(r => (bool)r["Required"]));

                // 文件中的控件设置读回来不变
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
                try
                {
                    Assert.True(h.Layer.SaveWorkFlow(file));
                    // Loading the saved file back into the same definition must give the same
                    // Required values.
                    h.Pd.LoadFromFile(file);
                }
                finally
                {
                    File.Delete(file);
                }
                kept = ((RealNode)h.Pd.GraphNode[step]).PropSetting.PropTable;
                Assert.Equal(new[] { false, true }, kept.Rows.Cast<DataRow>().Select(r => (bool)r["Required"]));
            }
        }
    }
}

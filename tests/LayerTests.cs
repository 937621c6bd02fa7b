/*
 * Exercises editing on a live Layer control through LayerTestHost. Each test builds a fresh host
 * and performs clicks, drags, key combinations or menu clicks at canvas coordinates. It then reads
 * the control's definition back to check elements, relations, transitions and selection. Elements
 * are fetched again by id after edits because the checks need the current stored objects, while
 * locations captured earlier serve as reference points. Every test wraps its host in using, so the
 * form closes even when an assertion fails.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WorkFlowDefinition;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 编辑操作：经 Layer 控件的公开成员和它自己的鼠标、按键处理程序
    /// </summary>
    public class LayerTests
    {
        /// <summary>
        /// Clicks and drags aim at a shape's centre to hit it.
        /// </summary>
        static Point Mid(BaseShape s)
        {
            return s.Center;
        }

        [Fact]
        public void NewFlow_ShowsStartAndEnd()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                // A step drawn first shows that ClearWorkFlow discards it: afterwards only the
                // start and end steps remain, in that order.
                h.Draw(4, new Point(50, 200));
                h.Layer.ClearWorkFlow();

                Assert.Equal(new[] { NodeType.FreeSend, NodeType.Completed }, h.Layer.WorkFlowElements.OfType<Node>().Select(n => n.StepType).ToArray());
                Panel p = (Panel)h.Get("panel3");
                // Renders the panel and samples the end step's centre to check the step is
                // actually painted, not merely present; that pixel must differ from white.
                using (Bitmap bmp = new Bitmap(p.Width, p.Height))
                {
                    p.DrawToBitmap(bmp, new Rectangle(Point.Empty, p.Size));
                    Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(Mid(h.Of(NodeType.Completed)).X, Mid(h.Of(NodeType.Completed)).Y).ToArgb());
                }
            }
        }

        [Fact]
        public void DrawStyle_PlacesEachTemplateAndLinesStartOnSteps()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                for (int s = 1; s <= 15; s++)
                {
                    // Lays templates on a grid with columns 140 px apart and rows 90 px apart. For
                    // s = 5 this gives (20 + 1·140, 500 + 1·90) = (160, 590).
                    Point p = new Point(20 + s % 4 * 140, 500 + s / 4 * 90);
                    BaseShape b = h.Draw(s, p);
                    // Template s creates step type s − 1 at exactly the click point, and DrawStyle
                    // resets to -1 after each placement.
                    Assert.Equal((NodeType)(s - 1), h.Pd.GraphNode[b.NodeID].StepType);
                    Assert.Equal(p, b.Location);
                    Assert.Equal(-1, h.Layer.DrawStyle);
                }
                // 分支、合并各带三条线
                Assert.Equal(2 + 15 + 6, h.Pd.GraphElement.Count);

                BaseShape start = h.Of(NodeType.FreeSend);
                // The line starts 5 px below the start's centre. It snaps to connection point 1,
                // its first joint is the start step, and start then counts one outgoing line.
                Line l = (Line)h.Draw(0, Point.Add(Mid(start), new Size(0, 5)));
                Assert.Equal(start.ConnectPoints[1], l.BeginPoint);
                Assert.Equal(start.NodeID, h.Pd.GraphRelation[l.NodeID].GetLineJoints(l.NodeID)[0]);
                Assert.Equal(1, start.OutCount);
            }
        }

        [Fact]
        public void Selecting_ClickCtrlClickRubberBandAndCtrlA()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                object last = null;
                // Records the object passed with each selection change: a single Node, or an
                // object array when several items are selected.
                h.Layer.SelectedShapeChanged += (s, o, m) => last = o;
                BaseShape start = h.Of(NodeType.FreeSend), end = h.Of(NodeType.Completed);
                Node ns = h.Pd.GraphNode[start.NodeID], ne = h.Pd.GraphNode[end.NodeID];

                h.Click(Mid(start));
                Assert.Same(ns, last);
                // Ctrl-click adds end to the selection, and Ctrl-click on the selected start
                // removes it again. A plain click on empty canvas at (10,300) then clears the
                // selection.
                h.Click(Mid(end), Keys.Control);
                Assert.Equal(new object[] { ns, ne }, (object[])last);
                h.Click(Mid(start), Keys.Control);
                Assert.Same(ne, h.Layer.SelectedObject);
                h.Click(new Point(10, 300));
                Assert.Null(h.Layer.SelectedObject);

                Rectangle r = start.ShapeRealBounds;
                // The rubber band runs from 5 px outside the start's bounds on every side,
                // enclosing only that step.
                h.Drag(new Point(r.Left - 5, r.Top - 5), new Point(r.Right + 5, r.Bottom + 5));
                Assert.Same(ns, last);

                // Ctrl+A selects both steps of the new flow, and the handler reports it consumed
                // the combination.
                Assert.True(h.Key(Keys.Control | Keys.A));
                Assert.Equal(2, ((object[])h.Layer.SelectedObject).Length);
            }
        }

        [Fact]
        public void DraggingShape_CarriesItsLines()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                BaseShape start = h.Of(NodeType.FreeSend);
                BaseShape step = h.Draw(4, new Point(60, 200));
                Line l = h.Connect(start, step);
                Point b = l.BeginPoint, e = l.EndPoint, loc = step.Location;

                // The step is selected by a click first, and the drag then starts on it.
                h.Click(Mid(step));
                h.Drag(Mid(step), Point.Add(Mid(step), new Size(40, 30)));

                step = h.El(step.NodeID);
                l = (Line)h.El(l.NodeID);
                // The step moves by the full (40,30). The line's begin stays on the start step,
                // while its end, attached to the moved step, shifts by the same offset.
                Assert.Equal(Point.Add(loc, new Size(40, 30)), step.Location);
                Assert.Equal(b, l.BeginPoint);
                Assert.Equal(Point.Add(e, new Size(40, 30)), l.EndPoint);
            }
        }

        [Fact]
        public void DraggingLineEndOntoStep_SnapsJoinsAndRebuildsTransitions()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                BaseShape start = h.Of(NodeType.FreeSend);
                BaseShape step = h.Draw(4, new Point(60, 200));
                Line l = h.Connect(start, step);

                // Once connected, the end snaps to the target's connection point 0, and the joints
                // list start then step. The step counts one incoming line, and the start's
                // transitions name the step by its id string.
                Assert.Equal(step.ConnectPoints[0], l.EndPoint);
                Assert.Equal(new[] { start.NodeID, step.NodeID }, h.Pd.GraphRelation[l.NodeID].GetLineJoints(l.NodeID));
                Assert.Equal(1, h.El(step.NodeID).InCount);
                Assert.Equal(step.NodeID.ToString(), ((RealNode)h.Pd.GraphNode[start.NodeID]).TransitionList.Nodes.Single().Name);
            }
        }

        [Fact]
        public void StepsFeedingOneJoin_EachGetTheNextStepOnce_AndLoseItWithTheJoinsLine()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                // Two task steps feed the join, and c follows it. Step a has two lines into the
                // join, so the duplicate must still yield a single transition entry.
                BaseShape a = h.Draw(4, new Point(60, 150)), b = h.Draw(4, new Point(300, 150));
                BaseShape join = h.Draw(3, new Point(180, 330)), c = h.Draw(5, new Point(180, 480));
                h.Connect(a, join);
                h.Connect(a, join);
                h.Connect(b, join);
                // Single demands exactly one line beginning at the join; its end is then dragged
                // onto c's top edge.
                Line l = (Line)h.El(h.Pd.GraphRelation.Keys.Single(k => h.Pd.GraphRelation[k].GetLineJoints(k)[0] == join.NodeID));
                h.Drag(l.EndPoint, new Point(c.Center.X, c.Location.Y + 5));
                // Lists a step's transition names, which are target step ids as strings.
                Func<BaseShape, string[]> next = s => ((RealNode)h.Pd.GraphNode[s.NodeID]).TransitionList.Nodes.Select(n => n.Name).ToArray();
                // Both feeding steps get c as their next step, past the join, with one entry each.
                Assert.Equal(new[] { c.NodeID.ToString() }, next(a));
                Assert.Equal(new[] { c.NodeID.ToString() }, next(b));

                l = (Line)h.El(l.NodeID);
                // Clicking the midpoint of the straight line selects it; Delete then removes it,
                // and the transitions to c must disappear from both feeding steps.
                h.Click(new Point((l.BeginPoint.X + l.EndPoint.X) / 2, (l.BeginPoint.Y + l.EndPoint.Y) / 2));
                Assert.True(h.Key(Keys.Delete));
                Assert.Empty(next(a));
                Assert.Empty(next(b));
            }
        }

        [Fact]
        public void DraggingBendPointsAndCtrlArrows()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                BaseShape start = h.Of(NodeType.FreeSend);
                BaseShape step = h.Draw(4, new Point(60, 200));
                Line l = h.Connect(start, step);
                Point b = l.BeginPoint, e = l.EndPoint;
                // The integer midpoint of the line's ends serves as a grab point on its body.
                Point m = new Point((b.X + e.X) / 2, (b.Y + e.Y) / 2);

                // 拖两端已连接的线身：折出拐点，再拖拐点
                h.Drag(m, new Point(m.X + 60, m.Y));
                // The first drag folds a bend 60 px right of m; the second grabs that bend and
                // lowers it by 20. The line then has exactly three points: begin, bend, end.
                h.Drag(new Point(m.X + 60, m.Y), new Point(m.X + 60, m.Y + 20));
                l = (Line)h.El(l.NodeID);
                Assert.Equal(new[] { b, new Point(m.X + 60, m.Y + 20), e }, l.Points);

                h.Click(Mid(step));
                Point loc = step.Location;
                // Each Ctrl+arrow nudges the selected step by one pixel in that direction.
                Assert.True(h.Key(Keys.Control | Keys.Right));
                Assert.True(h.Key(Keys.Control | Keys.Down));
                Assert.Equal(new Point(loc.X + 1, loc.Y + 1), h.El(step.NodeID).Location);
            }
        }

        [Fact]
        public void CopyPaste_MenuKeysAndCtrlDrag()
        {
            using (LayerTestHost h = new LayerTestHost())
            {
                BaseShape step = h.Draw(4, new Point(60, 200));
                ContextMenuStrip menu = (ContextMenuStrip)h.Get("contextMenuStrip1");
                // Builds a click event for the menu entry whose Tag equals the given text; First
                // throws if no entry matches.
                Func<string, ToolStripItemClickedEventArgs> item = tag => new ToolStripItemClickedEventArgs(menu.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == tag));

                h.Call("contextMenuStrip1_ItemClicked", menu, item("Copy"));
                h.Call("contextMenuStrip1_ItemClicked", menu, item("Paste"));
                // Each paste selects its new copy. The menu paste lands 10 px right and down of
                // the step. Ctrl+C then copies that selected copy, so Ctrl+V lands at the step's
                // location plus (20,20). All three names differ, and the task type is kept.
                Node c1 = (Node)h.Layer.SelectedObject;
                Assert.True(h.Key(Keys.Control | Keys.C));
                Assert.True(h.Key(Keys.Control | Keys.V));
                Node c2 = (Node)h.Layer.SelectedObject;

                Assert.Equal(Point.Add(step.Location, new Size(10, 10)), h.El(c1.NodeID).Location);
                Assert.Equal(Point.Add(step.Location, new Size(20, 20)), h.El(c2.NodeID).Location);
                Assert.Equal(NodeType.Task, c2.StepType);
                Assert.Equal(3, new[] { step.Name, c1.Name, c2.Name }.Distinct().Count());

                // The point 5 px inside the step's corner lies inside the original but not inside
                // the copies, which start 10 px further in.
                Point p = Point.Add(step.Location, new Size(5, 5));
                h.Click(p);
                // Ctrl-drag copies instead of moving: the original stays put and a new step
                // appears 300 px to the right. Nodes then number start, end, the step and three
                // copies.
                h.Drag(p, new Point(p.X + 300, p.Y), Keys.Control);
                BaseShape c3 = h.El(((Node)h.Layer.SelectedObject).NodeID);
                Assert.Equal(step.Location, h.El(step.NodeID).Location);
                Assert.NotEqual(step.NodeID, c3.NodeID);
                Assert.Equal(new Point(step.Location.X + 300, step.Location.Y), c3.Location);
                Assert.Equal(2 + 4, h.Pd.GraphNode.Count);
            }
        }
    }
}

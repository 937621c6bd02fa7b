/*
 * Tests ProcessDefinition without a canvas. Helpers build a start → task → end graph by filling
 * GraphElement, GraphNode and GraphRelation together, with a shape and its node sharing one Guid
 * key. Each line's Relation, keyed by the line id, holds the joints for its two ends. The tests
 * undo and redo edits, validate deliberately broken graphs, round-trip a definition through a
 * file, and check that property changes travel between nodes and shapes through events. Loading
 * needs a LoadShape handler to rebuild shapes from a Hashtable, and CreateShape plays that part
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using WorkFlowDefinition;
using Xunit;

namespace Tests
{
    public class ProcessDefinitionTests
    {
        #region 构图

        /// <summary>
        /// Adds a 60×40 shape at (100, y) plus a node under the same id. The y value keeps Name and
        /// Text unique: State at 100 gives Name "State100" and Text "t100".
        /// </summary>
        static Shape AddStep(ProcessDefinition pd, ShapeStyle ss, NodeType type, int y)
        {
            Shape s = new Shape();
            s.AddRectangle(new Rectangle(100, y, 60, 40));
            s.Stepstyle = ss;
            s.DrawStyle = (int)type;
            s.Name = ss.ToString() + y;
            s.Text = "t" + y;
            pd.GraphElement.Add(s.NodeID, s);
            // The two mailed types get a VirtualNode; every other type gets a RealNode.
            Node n = type == NodeType.SourceMailed || type == NodeType.TargetMailed
                ? (Node)new VirtualNode(pd, s.NodeID, s.Name, type) : new RealNode(pd, s.NodeID, s.Name, type);
            // The node copies text, font and colour from the shape, so both start out alike.
            n.Text = s.Text;
            n.TextFont = s.TextFont;
            n.GraphColor = s.GraphColor;
            pd.GraphNode.Add(n.NodeID, n);
            return s;
        }

        static Guid Link(ProcessDefinition pd, Guid from, Guid to)
        {
            Line l = new Line();
            // The two-segment geometry is fixed; only the relation decides which steps the line
            // joins.
            l.AddLine(new Point(10, 10), new Point(10, 60));
            l.AddLine(new Point(10, 60), new Point(40, 60));
            l.DrawStyle = -1;
            pd.GraphElement.Add(l.NodeID, l);
            Relation r = new Relation();
            // The joint added first belongs to from and the second to to. GetLineJoints lists them
            // in this order, and removing one cuts that end loose.
            r.Add(new Joint(l.NodeID, 0, 0, from, 1, 1));
            r.Add(new Joint(l.NodeID, 1, 1, to, 0, 0));
            pd.GraphRelation.Add(l.NodeID, r);
            return l.NodeID;
        }

        /// <summary>
        /// 开始 → 单步 → 结束
        /// </summary>
        static ProcessDefinition Flow(out Shape start, out Shape task, out Shape end)
        {
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            start = AddStep(pd, ShapeStyle.Start, NodeType.FreeSend, 0);
            task = AddStep(pd, ShapeStyle.State, NodeType.Task, 100);
            end = AddStep(pd, ShapeStyle.End, NodeType.Completed, 200);
            // Tests index GraphRelation.Keys by position and expect the start → task line at 0 and
            // task → end at 1.
            Link(pd, start.NodeID, task.NodeID);
            Link(pd, task.NodeID, end.NodeID);
            return pd;
        }

        static object FromBase64(object s)
        {
            // Decodes the Base64 text and deserializes it with BinaryFormatter, as saved shape
            // values are stored.
            return new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String((string)s)));
        }

        /// <summary>
        /// 与 WorkFlowManager.CreateShape(Hashtable) 读同样的键
        /// </summary>
        static void CreateShape(ProcessDefinition pd, Hashtable ht)
        {
            BaseShape bs;
            // A line is rebuilt as one segment per consecutive pair of saved points, so three
            // points give two segments. Any other style becomes a 60×40 rectangle at LeftD, TopD.
            if (Convert.ToInt32(ht["Stepstyle"]) == (int)ShapeStyle.Line)
            {
                Line l = new Line();
                List<Point> pts = (List<Point>)FromBase64(ht["EndPoints"]);
                for (int i = 0; i < pts.Count - 1; i++)
                    l.AddLine(pts[i], pts[i + 1]);
                bs = l;
            }
            else
            {
                Shape s = new Shape();
                s.AddRectangle(new Rectangle(Convert.ToInt32(ht["LeftD"]), Convert.ToInt32(ht["TopD"]), 60, 40));
                bs = s;
            }
            // Copies each key onto the property of the same name. The four listed keys hold
            // BinaryFormatter payloads. Other keys are converted from their string form by the
            // property type's TypeConverter, but only when such a writable property exists.
            foreach (string key in ht.Keys)
            {
                var pi = bs.GetType().GetProperty(key);
                if (key == "GraphColor" || key == "VerAlignment" || key == "HerAlignment" || key == "TextLocation")
                    pi.SetValue(bs, FromBase64(ht[key]), null);
                else if (pi != null && pi.CanWrite)
                    pi.SetValue(bs, System.ComponentModel.TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(ht[key].ToString()), null);
            }
            // NodeID has been set from the table by the loop above, so the shape lands under its
            // saved id.
            pd.GraphElement.Add(bs.NodeID, bs);
        }

        #endregion

        [Fact]
        public void PushPopup_UndoAndRedoRestoreTheGraph()
        {
            Shape start, task, end;
            ProcessDefinition pd = Flow(out start, out task, out end);
            Assert.True(pd.IsStackEmpty(StackType.Undo));
            // Push snapshots the graph before the edits. Undo restores that snapshot as new
            // objects and moves the edited state onto the redo stack.
            pd.Push();
            pd.GraphElement[task.NodeID].Text = "changed";
            AddStep(pd, ShapeStyle.State, NodeType.Decision, 300);

            pd.Popup(StackType.Undo);
            // The five elements are three steps and two lines; the Decision step added after Push
            // is gone, and the task text is back to t100.
            Assert.Equal(5, pd.GraphElement.Count);
            Assert.Equal(3, pd.GraphNode.Count);
            Assert.Equal(2, pd.GraphRelation.Count);
            Assert.Equal("t100", pd.GraphElement[task.NodeID].Text);
            Assert.NotSame(task, pd.GraphElement[task.NodeID]);
            Assert.True(pd.IsStackEmpty(StackType.Undo));

            // Redo brings back the sixth element and the changed text, and leaves the redo stack
            // empty.
            pd.Popup(StackType.Redo);
            Assert.Equal(6, pd.GraphElement.Count);
            Assert.Equal("changed", pd.GraphElement[task.NodeID].Text);
            Assert.True(pd.IsStackEmpty(StackType.Redo));
            BaseShape before = pd.GraphElement[task.NodeID];
            pd.Popup(StackType.Redo);   // 空栈：内容不变，换成新对象（调用者会重新挂接事件）
            Assert.Equal(6, pd.GraphElement.Count);
            Assert.Equal("changed", pd.GraphElement[task.NodeID].Text);
            Assert.NotSame(before, pd.GraphElement[task.NodeID]);
        }

        [Theory]
        [InlineData("ok"), InlineData("NoStart"), InlineData("NoEnd"), InlineData("LineIntoStart"), InlineData("LineOutOfEnd")]
        [InlineData("StartNoSuccessor"), InlineData("EndNoPredecessor"), InlineData("AdjoiningVirtual")]
        public void CheckWorkFlow_FindsEachFaultAndNamesTheStep(string fault)
        {
            Shape start, task, end;
            ProcessDefinition pd = Flow(out start, out task, out end);
            // Stays Guid.Empty for faults that name no step, which here are a missing start or a
            // missing end.
            Guid expected = Guid.Empty;
            switch (fault)
            {
                // Only the shape is removed; its node and lines stay behind.
                case "NoStart": pd.GraphElement.Remove(start.NodeID); break;
                case "NoEnd": pd.GraphElement.Remove(end.NodeID); break;
                case "LineIntoStart": Link(pd, task.NodeID, start.NodeID); expected = start.NodeID; break;
                case "LineOutOfEnd": Link(pd, end.NodeID, task.NodeID); expected = end.NodeID; break;
                case "StartNoSuccessor":
                    // Drops the second joint of the start → task line, so the start step's line
                    // leads nowhere.
                    pd.GraphRelation[new List<Guid>(pd.GraphRelation.Keys)[0]].RemoveAt(1);
                    expected = start.NodeID;
                    break;
                case "EndNoPredecessor":
                    // Drops the first joint of the task → end line, so nothing feeds the end step.
                    pd.GraphRelation[new List<Guid>(pd.GraphRelation.Keys)[1]].RemoveAt(0);
                    expected = end.NodeID;
                    break;
                case "AdjoiningVirtual":
                    // A split linked straight to a join; the check must name the join.
                    Shape split = AddStep(pd, ShapeStyle.Split, NodeType.SourceMailed, 300);
                    Shape join = AddStep(pd, ShapeStyle.Join, NodeType.TargetMailed, 400);
                    Link(pd, split.NodeID, join.NodeID);
                    expected = join.NodeID;
                    break;
            }
            if (fault == "ok")
            {
                // The intact flow must pass without throwing.
                pd.CheckWorkFlow();
                return;
            }
            ProcessDefinitionException ex = Assert.Throws<ProcessDefinitionException>(() => pd.CheckWorkFlow());
            Assert.False(string.IsNullOrEmpty(ex.Message));
            Assert.Equal(expected, ex.NodeID);
        }

        [Fact]
        public void SaveThenLoad_GivesTheSameGraphAndIdCode()
        {
            Shape start, task, end;
            ProcessDefinition pd = Flow(out start, out task, out end);
            // A changed pen colour, a text location on the first line, and a shapeless node of
            // type 999 each have to survive the round trip.
            pd.GraphElement[task.NodeID].PenColor = Color.Red;
            ((Line)pd.GraphElement[new List<Guid>(pd.GraphRelation.Keys)[0]]).TextLocation = new Point(30, 70);
            // 没有图元的自由流程节点
            RealNode free = new RealNode(pd, Guid.NewGuid(), "free1", (NodeType)999);
            TreeView tv = new TreeView();
            // The free node's transition tree holds one entry keyed by the task id, tagged with a
            // Root that refers to the task.
            TreeNode tn = tv.Nodes.Add(task.NodeID.ToString(), "to task");
            tn.Tag = new Root(free, task.NodeID.ToString(), "单步", "t100", NodeType.Task);
            free.TransitionList = new TreeViewManager.TreeViewData(tv);
            pd.GraphNode.Add(free.NodeID, free);
            DataTable dt = new DataTable("Setting");
            dt.Columns.Add("StepID");
            dt.Rows.Add(task.NodeID.ToString());
            pd.PropertySetting = dt;
            // Supplies the canvas written with the flow; WorkFlowOpened hands it back on load.
            pd.WorkFlowSaving += (s, e) => e.DrawCanvas = new WorkFlowDefinition.Canvas { Scale = 1.5f, Width = 600, Height = 800, BackColor = -1 };
            string file = Path.GetTempFileName();
            pd.Save(file);

            ProcessDefinition pd2 = new ProcessDefinition(Guid.Empty, null);
            // Pushing before the load lets the test check that loading leaves the undo stack
            // empty.
            pd2.Push();
            int events = 0;
            WorkFlowDefinition.Canvas canvas = null;
            // Each saved shape arrives as a Hashtable. Five calls are expected, one per step and
            // per line, and none for the shapeless node.
            pd2.LoadShape += (s, ht) => { CreateShape(pd2, ht); events++; };
            // Nodes are already in place when WorkFlowOpened fires: the three steps plus the free
            // node.
            pd2.WorkFlowOpened += (s, e) => { canvas = e.DrawCanvas; Assert.Equal(4, pd2.GraphNode.Count); };
            pd2.LoadFromFile(file);
            File.Delete(file);

            Assert.Equal(5, events);
            Assert.True(pd2.IsStackEmpty(StackType.Undo));
            Assert.Equal(1.5f, canvas.Scale);
            Assert.Equal(800, canvas.Height);
            // The id code matches after loading and changes once a node's text differs, so it
            // depends on node content.
            Assert.Equal(pd.GetIdCode(), pd2.GetIdCode());
            Assert.Equal(Color.Red, pd2.GraphElement[task.NodeID].PenColor);
            Assert.Equal(new Point(30, 70), ((Line)pd2.GraphElement[new List<Guid>(pd.GraphRelation.Keys)[0]]).TextLocation);
            Assert.IsType<RealNode>(pd2.GraphNode[task.NodeID]);
            Assert.Equal(NodeType.Task, pd2.GraphNode[task.NodeID].StepType);
            RealNode free2 = (RealNode)pd2.GraphNode[free.NodeID];
            Assert.Equal(999, (int)free2.StepType);
            Assert.Equal("free1", free2.Name);
            Assert.Equal(task.NodeID.ToString(), free2.TransitionList.Nodes[0].Name);
            Assert.Equal(task.NodeID.ToString(), pd2.PropertySetting.Rows[0]["StepID"]);
            Assert.Equal(pd.GraphRelation.Count, pd2.GraphRelation.Count);
            Guid line = new List<Guid>(pd.GraphRelation.Keys)[1];
            Assert.Equal(pd.GraphRelation[line].GetLineJoints(line), pd2.GraphRelation[line].GetLineJoints(line));

            pd2.GraphNode[task.NodeID].Text = "other";
            Assert.NotEqual(pd.GetIdCode(), pd2.GetIdCode());
        }

        [Fact]
        public void NodePropertyChange_ReachesTheShapeAndRedraws()
        {
            Shape start, task, end;
            ProcessDefinition pd = Flow(out start, out task, out end);
            Node node = pd.GraphNode[task.NodeID];
            // Both directions run through ChangePropertyValue: node changes reach the shape and
            // raise RedrawShape, while shape changes reach the node.
            node.PropertyValueChanged += pd.ChangePropertyValue;
            task.PropertyValueChanged += pd.ChangePropertyValue;
            List<Guid> redrawn = new List<Guid>();
            List<Point> moved = new List<Point>();
            pd.RedrawShape += (s, id, m) => redrawn.Add(id);
            pd.ChangeShapeLocation += (s, id, p) => moved.Add(p);

            node.Text = "new text";
            node.TextColor = Color.Blue;
            Assert.Equal("new text", task.Text);
            Assert.Equal(Color.Blue, task.TextColor);
            Assert.Contains(task.NodeID, redrawn);
            task.PenWidth = 3f;     // 反方向：图元到步骤
            Assert.Equal(3f, node.PenWidth);

            // With IsLocChanged false, the next location set raises no ChangeShapeLocation. The
            // following set does, carrying the new point (7,9).
            node.IsLocChanged = false;  // 程序设置位置不引发事件
            node.DisplayLocation = new Point(5, 5);
            Assert.Empty(moved);
            node.DisplayLocation = new Point(7, 9);
            Assert.Equal(new[] { new Point(7, 9) }, moved);
        }

        [Fact]
        public void TransitionList_RaisesTransitionListChangedOnlyWhileIsAdjust()
        {
            Shape start, task, end;
            ProcessDefinition pd = Flow(out start, out task, out end);
            RealNode node = (RealNode)pd.GraphNode[task.NodeID];
            node.PropertyValueChanged += pd.ChangePropertyValue;
            List<Guid> changed = new List<Guid>();
            pd.TransitionListChanged += (s, id) => changed.Add(id);

            // TransitionListChanged fires with the node id only while IsAdjust is true; the same
            // assignment with it false raises nothing.
            node.IsAdjust = false;
            node.TransitionList = new TreeViewManager.TreeViewData(new TreeView());
            Assert.Empty(changed);
            node.IsAdjust = true;
            node.TransitionList = new TreeViewManager.TreeViewData(new TreeView());
            Assert.Equal(new[] { task.NodeID }, changed);
        }
    }
}

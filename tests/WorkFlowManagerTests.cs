/*
 * Drives WorkFlowManager the way the drawing layer does, with a fresh ProcessDefinition for each
 * test. It checks the graph the manager keeps: which nodes each line joins in GraphRelation, the
 * in and out counts of shapes, snapping limits, automatic join insertion, naming and deletion.
 * Each move takes two calls: a temporary copy from CreateTempLine or CreateTempShape, then
 * MoveSingleShape with the same cursor location and points. Setting a step's TransitionList
 * reaches CreateShapeByCondition through the TransitionListChanged handler, and that call draws
 * the lines to the new next steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Layer;
using WorkFlowDefinition;
using Xunit;

namespace Tests
{
    /// <summary>
    /// WorkFlowManager 的规则：流程按 Layer 的调用方式建立（新流程的开始在 (287,20)，结束在 (287,420)）
    /// </summary>
    public class WorkFlowManagerTests
    {
        readonly ProcessDefinition m_Pd = new ProcessDefinition(Guid.NewGuid(), "设计者");
        readonly WorkFlowManager m_Wfm = new WorkFlowManager();

        public WorkFlowManagerTests()
        {
            // The definition is attached before initialising, and the tests later find a FreeSend
            // start node and a Completed end node in it.
            m_Wfm.ProcDef = m_Pd;
            m_Wfm.InitializeWorkFlow(new Rectangle(0, 0, 624, 1040));
            // Layer：转移列表改变时按它画线
            m_Pd.TransitionListChanged += (s, id) => m_Wfm.CreateShapeByCondition(id);
        }

        BaseShape El(Guid id)
        {
            return m_Pd.GraphElement[id];
        }

        Guid Of(NodeType t)
        {
            return m_Pd.GraphNode.Values.First(n => n.StepType == t).NodeID;
        }

        Guid[] Joints(Guid line)
        {
            Relation r;
            // GetLineJoints gives the begin node and the end node of a line. A line missing from
            // GraphRelation, such as a free line, yields two empty ids, so the tests can compare
            // it the same way.
            return m_Pd.GraphRelation.TryGetValue(line, out r) ? r.GetLineJoints(line) : new[] { Guid.Empty, Guid.Empty };
        }

        /// <summary>
        /// 拖动线的终点（Layer 的 CreateMoveShapes 与 MouseUp）
        /// </summary>
        void DragEnd(Guid line, Point dst)
        {
            Point src = ((Line)El(line)).EndPoint;
            Dictionary<Guid, BaseShape> t = m_Wfm.CreateTempLine(line, CursorLocation.EndPoint, src, dst, Keys.None);
            // The temporary dictionary is passed by ref and committed with the same EndPoint
            // location and points that were used to build it.
            m_Wfm.MoveSingleShape(ref t, line, Keys.None, new object[] { CursorLocation.EndPoint, src, dst }, true);
        }

        /// <summary>
        /// 拖动图形，中心移到 dst
        /// </summary>
        void DragShape(Guid shape, Point dst)
        {
            Point src = El(shape).Center;
            Dictionary<Guid, BaseShape> t = m_Wfm.CreateTempShape(new List<Guid> { shape }, src, dst, Keys.None);
            m_Wfm.MoveSingleShape(ref t, shape, Keys.None, new object[] { CursorLocation.MoveShape, src, dst }, true);
        }

        /// <summary>
        /// The tests rely on assigning TransitionList to raise the handler set in the constructor.
        /// Each target is given by its id text.
        /// </summary>
        void Next(Guid from, params Guid[] to)
        {
            ((RealNode)m_Pd.GraphNode[from]).TransitionList = new TreeViewManager.TreeViewData
            {
                Nodes = to.Select(g => new TreeViewManager.TreeNodeData { Name = g.ToString() }).ToArray()
            };
        }

        [Fact]
        public void Snapping_FollowsTheLineLimitsOfNodeConfig()
        {
            // Of two lines started at the same spot below the visual step, only the first snaps to
            // it, because that step allows one outgoing line. Its begin point moves from y=230 to
            // 235. The task accepts both lines.
            Guid visual = m_Wfm.CreateShape((int)NodeType.Visual, 100, 200);   // 入 1 出 1
            Guid task = m_Wfm.CreateShape((int)NodeType.Task, 300, 200);       // 入 1 出 n

            Guid v1 = m_Wfm.CreateShape(-1, 162, 230), v2 = m_Wfm.CreateShape(-1, 162, 230);
            Guid t1 = m_Wfm.CreateShape(-1, 362, 230), t2 = m_Wfm.CreateShape(-1, 362, 230);
            // A line started near the end node stays unattached.
            Guid e1 = m_Wfm.CreateShape(-1, 312, 440);
            Assert.Equal(visual, Joints(v1)[0]);
            Assert.Equal(new Point(162, 235), ((Line)El(v1)).BeginPoint);
            Assert.Equal(Guid.Empty, Joints(v2)[0]);
            Assert.Equal(new[] { task, task }, new[] { Joints(t1)[0], Joints(t2)[0] });
            Assert.Equal(2, El(task).OutCount);
            Assert.Equal(Guid.Empty, Joints(e1)[0]);

            // Dropping a line's end on the start node does not attach it. On the visual step the
            // end snaps to 162,200, and once that step's single input is taken, t2 stays free.
            DragEnd(t1, new Point(312, 30));
            Assert.Equal(Guid.Empty, Joints(t1)[1]);
            DragEnd(t1, new Point(160, 205));
            DragEnd(t2, new Point(170, 205));
            Assert.Equal(visual, Joints(t1)[1]);
            Assert.Equal(new Point(162, 200), ((Line)El(t1)).EndPoint);
            Assert.Equal(Guid.Empty, Joints(t2)[1]);
            Assert.Equal(1, El(visual).InCount);
        }

        [Fact]
        public void DraggingALineEndOrASplit_MovesOnceAndChecksEachLineOnItsOwn()
        {
            // 在手柄范围内拖动线的终点：只移动一次
            Guid free = m_Wfm.CreateShape(-1, 500, 300);
            Point src = ((Line)El(free)).EndPoint, dst = Point.Add(src, new Size(2, 1));
            // The temporary line's end equals dst, so a drag within the handle range moves it by
            // (2,1) once, not twice.
            Assert.Equal(dst, ((Line)m_Wfm.CreateTempLine(free, CursorLocation.EndPoint, src, dst, Keys.None)[free]).EndPoint);

            // 分支拖到空闲线的终点上：前面一条从单步出发的线不影响这条线的检查
            Guid split = m_Wfm.CreateShape((int)NodeType.SourceMailed, 250, 600);
            // Removes the only line ending at the split, so the split has no input left.
            m_Wfm.DeleteFlowChart(new List<Guid> { m_Pd.GraphRelation.Keys.Single(k => Joints(k)[1] == split) }, false);
            Guid task = m_Wfm.CreateShape((int)NodeType.Task, 100, 100);
            Guid tl = m_Wfm.CreateShape(-1, 162, 130), l = m_Wfm.CreateShape(-1, 700, 300);
            DragShape(split, Point.Add(((Line)El(l)).EndPoint, new Size(0, 5)));
            // The line tl from the task must not stop l from being joined to the split.
            Assert.Equal(new[] { task, split }, new[] { Joints(tl)[0], Joints(l)[1] });
        }

        [Fact]
        public void CheckResponseRestriction_KeepsSplitsAfterTaskAndDecisionOff()
        {
            Guid task = m_Wfm.CreateShape((int)NodeType.Task, 100, 100);
            Guid visual = m_Wfm.CreateShape((int)NodeType.Visual, 400, 100);
            Guid tl = m_Wfm.CreateShape(-1, 162, 130), vl = m_Wfm.CreateShape(-1, 462, 130);
            Guid split = m_Wfm.CreateShape((int)NodeType.SourceMailed, 250, 600);
            Guid inLine = m_Pd.GraphRelation.Keys.Single(l => Joints(l)[1] == split);
            m_Wfm.DeleteFlowChart(new List<Guid> { inLine }, false);
            Assert.Equal(0, El(split).InCount);

            // 分支移到步骤出线的终点上：单步之后不接，传阅之后接上
            DragShape(split, new Point(162, 220));
            // A split dropped on the task's outgoing line is left unattached. Dropped on the
            // visual step's line, it is joined and counts one input.
            Assert.Equal(Guid.Empty, Joints(tl)[1]);
            DragShape(split, new Point(462, 220));
            Assert.Equal(split, Joints(vl)[1]);
            Assert.Equal(1, El(split).InCount);

            Guid decision = m_Wfm.CreateShape((int)NodeType.Decision, 100, 300);
            // A split may not follow a decision or the end node. Task to visual is allowed, and
            // with an empty source the split passes.
            Assert.False(m_Wfm.CheckResponseRestriction(decision, split));
            Assert.False(m_Wfm.CheckResponseRestriction(Of(NodeType.Completed), split));
            Assert.True(m_Wfm.CheckResponseRestriction(task, visual));
            Assert.True(m_Wfm.CheckResponseRestriction(Guid.Empty, split));
        }

        [Fact]
        public void SecondPredecessor_InsertsOneVirtualJoin()
        {
            Guid a = m_Wfm.CreateShape(3, 50, 150), b = m_Wfm.CreateShape(3, 250, 150), d = m_Wfm.CreateShape(4, 450, 150);
            Guid c = m_Wfm.CreateShape(5, 250, 400);

            Next(a, c);
            Assert.Equal(1, El(c).InCount);
            Assert.DoesNotContain(m_Pd.GraphNode.Values, n => n.StepType == NodeType.TargetMailed);

            Next(b, c);
            // The second predecessor makes a TargetMailed join appear. The third reuses it, so
            // there is exactly one.
            Guid join = Of(NodeType.TargetMailed);
            Next(d, c);
            Assert.Single(m_Pd.GraphNode.Values, n => n.StepType == NodeType.TargetMailed);
            string[] links = m_Pd.GraphRelation.Keys.Select(l => Joints(l)).Select(j => m_Pd.GraphNode[j[0]].Name + ">" + m_Pd.GraphNode[j[1]].Name).OrderBy(s => s).ToArray();
            string A = m_Pd.GraphNode[a].Name, B = m_Pd.GraphNode[b].Name, D = m_Pd.GraphNode[d].Name, C = m_Pd.GraphNode[c].Name, J = m_Pd.GraphNode[join].Name;
            // All three steps now lead to the join, and only the join leads to c. This gives the
            // join three inputs and c one, and the join is placed above c.
            Assert.Equal(new[] { A + ">" + J, B + ">" + J, D + ">" + J, J + ">" + C }.OrderBy(s => s), links);
            Assert.Equal(new[] { 3, 1, 1 }, new[] { El(join).InCount, El(join).OutCount, El(c).InCount });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { El(a).OutCount, El(b).OutCount, El(d).OutCount });
            Assert.True(El(join).Center.Y < El(c).Center.Y);
        }

        [Fact]
        public void TwoLinesFromAStepIntoOneJoin_KeepTheirNextStep()
        {
            Guid a = m_Wfm.CreateShape(3, 50, 150), c = m_Wfm.CreateShape(5, 50, 600);
            Guid join = m_Wfm.CreateShape((int)NodeType.TargetMailed, 50, 400);
            Point top = new Point(El(join).Center.X, El(join).Location.Y + 5);
            Guid l1 = m_Wfm.CreateShape(-1, 112, 180), l2 = m_Wfm.CreateShape(-1, 112, 180);
            DragEnd(l1, top);
            DragEnd(l2, top);
            DragEnd(m_Pd.GraphRelation.Keys.Single(k => Joints(k)[0] == join), new Point(El(c).Center.X, El(c).Location.Y + 5));
            Assert.Equal(new[] { a, join, a, join }, Joints(l1).Concat(Joints(l2)));

            Next(a, c);
            // Setting c as a's next step keeps both lines on the join and adds no direct line, so
            // c still has one input.
            Assert.Equal(new[] { a, join, a, join }, Joints(l1).Concat(Joints(l2)));
            Assert.Equal(1, El(c).InCount);
        }

        [Fact]
        public void NewElements_TakeTheSmallestFreeNumberOfTheirKind()
        {
            Assert.Equal(new[] { "start1", "end1" }, m_Pd.GraphElement.Values.Select(s => s.Name));
            Guid s1 = m_Wfm.CreateShape(3, 50, 150), s2 = m_Wfm.CreateShape(4, 250, 150);
            Guid l1 = m_Wfm.CreateShape(-1, 10, 10);
            Guid sp = m_Wfm.CreateShape(1, 400, 600);
            // Each name is a kind prefix plus the smallest free number. The free line is line1,
            // and the split's three related lines take line2 to line4. The free line is not in
            // GraphRelation.
            Assert.Equal(new[] { "state1", "state2", "line1", "split1" }, new[] { s1, s2, l1, sp }.Select(g => El(g).Name));
            Assert.Equal(new[] { "line2", "line3", "line4" }, m_Pd.GraphRelation.Keys.Select(g => El(g).Name).OrderBy(n => n));

            m_Wfm.DeleteFlowChart(new List<Guid> { s1 }, false);
            // Deleting state1 frees that number for the next step.
            Assert.Equal("state1", El(m_Wfm.CreateShape(5, 50, 300)).Name);

            BaseShape copy = El(s2).Clone();
            m_Wfm.PasteShape(new Dictionary<Guid, BaseShape> { { s2, copy } }, false);
            // The pasted copy gets a new NodeID and the next free number, state3, in both the
            // shape and the node.
            Assert.Equal("state3", copy.Name);
            Assert.NotEqual(s2, copy.NodeID);
            Assert.Equal("state3", m_Pd.GraphNode[copy.NodeID].Name);

            // 剪切后粘贴：原图元的连接关系随之去掉，相连图元的出入度减少
            Guid l = m_Wfm.CreateShape(-1, 312, 65);
            DragEnd(l, new Point(El(s2).Center.X, El(s2).Location.Y + 5));
            // With true the paste is a cut: s2 is removed, the line's end is detached and its out
            // count drops to 0.
            m_Wfm.PasteShape(new Dictionary<Guid, BaseShape> { { s2, El(s2).Clone() } }, true);
            Assert.False(m_Pd.GraphElement.ContainsKey(s2));
            Assert.Equal(new[] { Of(NodeType.FreeSend), Guid.Empty }, Joints(l));
            Assert.Equal(0, El(l).OutCount);
        }

        [Fact]
        public void Delete_UpdatesDegreesAndJoints()
        {
            Guid start = Of(NodeType.FreeSend), end = Of(NodeType.Completed);
            Guid task = m_Wfm.CreateShape(3, 250, 200);
            Guid l1 = m_Wfm.CreateShape(-1, 312, 65);
            DragEnd(l1, new Point(312, 205));
            Guid l2 = m_Wfm.CreateShape(-1, 312, 230);
            DragEnd(l2, new Point(312, 425));
            Assert.Equal(new[] { task, end }, Joints(l2));
            Guid[] adjusted = null;
            m_Wfm.CreateNextSteps += (s, ids, os) => adjusted = ids;

            m_Wfm.DeleteFlowChart(new List<Guid> { task }, true);
            // Deleting the task with true raises CreateNextSteps with the ids of its predecessors,
            // here only the start.
            Assert.Equal(new[] { start }, adjusted);
            Assert.Equal(new[] { start, Guid.Empty }, Joints(l1));
            Assert.Equal(new[] { Guid.Empty, end }, Joints(l2));
            // For a line, InCount follows its attached begin and OutCount its attached end, so l1
            // keeps 1,0 and l2 keeps 0,1.
            Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { El(l1).InCount, El(l1).OutCount, El(l2).InCount, El(l2).OutCount });
            Assert.Equal(new[] { 1, 1 }, new[] { El(start).OutCount, El(end).InCount });
            Assert.False(m_Pd.GraphNode.ContainsKey(task));

            m_Wfm.DeleteFlowChart(new List<Guid> { l1, l2 }, false);
            // Removing the lines clears the remaining counts and leaves GraphRelation empty.
            Assert.Equal(new[] { 0, 0 }, new[] { El(start).OutCount, El(end).InCount });
            Assert.Empty(m_Pd.GraphRelation);
        }
    }
}

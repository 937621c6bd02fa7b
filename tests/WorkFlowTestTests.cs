/*
 * Builds flow charts with WorkFlowManager and then runs a WorkFlowInstance over the definition.
 * Charts are built in two ways: by dragging the free ends of a split's or join's own lines onto
 * steps, or by setting a step's next steps. The instance starts at the start node. GetNextSteps
 * lists the next steps for each outgoing choice, and Advance moves one current step on. Join
 * arrivals and taken steps are recorded until the end node is reached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WorkFlowDefinition;
using WorkFlowTest;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 流程测试运行的流转规则；流程图经 WorkFlowManager 按设计器的操作画出
    /// </summary>
    public class WorkFlowTestTests
    {
        private ProcessDefinition m_Pd = new ProcessDefinition(Guid.Empty, null);
        private Layer.WorkFlowManager m_Wfm;
        private Guid m_Start, m_End;

        public WorkFlowTestTests()
        {
            m_Wfm = new Layer.WorkFlowManager(p => p);
            m_Wfm.ProcDef = m_Pd;
            m_Wfm.InitializeWorkFlow(new Rectangle(0, 0, 600, 600));
            m_Start = m_Pd.GraphNode.Values.First(n => n.StepType == NodeType.FreeSend).NodeID;
            m_End = m_Pd.GraphNode.Values.First(n => n.StepType == NodeType.Completed).NodeID;
        }

        #region 画图
        /// <summary>
        /// 拖动连线的一端到目标图元中心
        /// </summary>
        private void Drag(Guid lineID, CursorLocation cl, Point src, Guid target)
        {
            // The end is dropped on the target's centre so the manager snaps it to that shape.
            Point dst = m_Pd.GraphElement[target].Center;
            Dictionary<Guid, BaseShape> tmp = m_Wfm.CreateTempLine(lineID, cl, src, dst, Keys.None);
            m_Wfm.MoveSingleShape(ref tmp, lineID, Keys.None, new object[] { cl, src, dst }, false);
        }

        /// <summary>
        /// 从工具箱放一个分支（nType 1）或合并（nType 2），把它自带连线的空闲端拖到步骤上：
        /// 左侧连线接 left，右侧接 right，单独一侧接 single
        /// </summary>
        private void AddVirtual(int nType, int y, Guid single, Guid left, Guid right)
        {
            Guid id = m_Wfm.CreateShape(nType, 250, y);
            int x = m_Pd.GraphElement[id].Center.X;
            // Iterates over a snapshot of the keys while the drags change the graph.
            foreach (Guid lineID in m_Pd.GraphRelation.Keys.ToList())
            {
                Guid[] ends = m_Pd.GraphRelation[lineID].GetLineJoints(lineID);
                Line line = (Line)m_Pd.GraphElement[lineID];
                if (ends[1] == id)
                {
                    // A line ending at the new node has its begin dragged. For a split, the only
                    // input comes from single. For a join, each input comes from the step on the
                    // side of the node centre where its begin lies.
                    Drag(lineID, CursorLocation.BeginPoint, line.BeginPoint, nType == 1 ? single : line.BeginPoint.X < x ? left : right);
                }
                else if (ends[0] == id)
                {
                    // Lines leaving the node are dragged by their end, the mirror case. A join's
                    // single output goes to single, and a split's outputs go left or right.
                    Drag(lineID, CursorLocation.EndPoint, line.EndPoint, nType == 2 ? single : line.EndPoint.X < x ? left : right);
                }
            }
        }

        /// <summary>
        /// 开始 → 分支 → A、B → 合并 → 结束
        /// </summary>
        private Guid[] SplitJoinFlow()
        {
            Guid a = m_Wfm.CreateShape(3, 100, 200);
            Guid b = m_Wfm.CreateShape(4, 400, 200);
            // The split at y=120 sits between the start and the steps at y=200, and the join at
            // y=320 sits between the steps and the end.
            AddVirtual(1, 120, m_Start, a, b);
            AddVirtual(2, 320, m_End, a, b);
            return new Guid[] { a, b };
        }

        /// <summary>
        /// 在步骤的转移条件里设下一步（如属性编辑器那样），由 WorkFlowManager 连线
        /// </summary>
        private void SetNextSteps(Guid stepID, params Guid[] next)
        {
            TreeView tv = new TreeView();
            foreach (Guid id in next)
            {
                tv.Nodes.Add(id.ToString(), id.ToString());
            }
            ((RealNode)m_Pd.GraphNode[stepID]).TransitionList = new TreeViewManager.TreeViewData(tv);
            // No handler is attached in this class, so the lines are drawn by calling
            // CreateShapeByCondition directly.
            m_Wfm.CreateShapeByCondition(stepID);
        }
        #endregion

        [Fact]
        public void SplitSendsInstanceDownEveryBranch()
        {
            Guid[] ab = SplitJoinFlow();
            WorkFlowInstance wi = new WorkFlowInstance(m_Pd);

            Assert.Equal(new[] { m_Start }, wi.CurrentSteps);
            Dictionary<Guid, List<Guid>> next = wi.GetNextSteps(m_Start);
            // The split is passed straight through: the one choice from the start lists both a and
            // b. From a, the join leads on to the end.
            Assert.Equal(ab.OrderBy(g => g), next.Values.Single().OrderBy(g => g));
            Assert.Equal(new[] { m_End }, wi.GetNextSteps(ab[0]).Values.Single());

            // The start has a single choice here, so Guid.Empty is accepted and both branches
            // become current.
            Assert.True(wi.Advance(m_Start, Guid.Empty));
            Assert.Equal(ab.OrderBy(g => g), wi.CurrentSteps.OrderBy(g => g));
        }

        [Fact]
        public void JoinWaitsForAllBranchesThenEndIsReached()
        {
            Guid[] ab = SplitJoinFlow();
            WorkFlowInstance wi = new WorkFlowInstance(m_Pd);
            wi.Advance(m_Start, Guid.Empty);

            Assert.True(wi.Advance(ab[0], Guid.Empty));
            Assert.Equal(new[] { ab[1] }, wi.CurrentSteps);
            // The first branch to reach the join is held as an arrival, and the join does not pass
            // yet.
            Assert.Single(wi.JoinArrivals);
            Assert.False(wi.IsCompleted);

            Assert.True(wi.Advance(ab[1], Guid.Empty));
            Assert.Equal(new[] { m_End }, wi.CurrentSteps);
            Assert.Empty(wi.JoinArrivals);
            // The last branch releases the join, clears the arrivals and makes the end current,
            // which completes the instance.
            Assert.True(wi.IsCompleted);
            Assert.Equal(new[] { m_Start, ab[0], ab[1], m_End }.OrderBy(g => g), wi.TakenSteps.OrderBy(g => g));
            Assert.Equal(m_End, wi.TakenSteps.Last());
        }

        [Fact]
        public void ChosenStepPassesJoinOfExclusivePaths()
        {
            Guid c = m_Wfm.CreateShape(3, 250, 150);
            Guid d = m_Wfm.CreateShape(3, 100, 300);
            Guid x = m_Wfm.CreateShape(3, 400, 300);
            SetNextSteps(m_Start, c);
            SetNextSteps(c, d, x);
            SetNextSteps(d, m_End);
            SetNextSteps(x, m_End);
            // The two steps that lead to the end get a join inserted automatically.
            Assert.Contains(m_Pd.GraphNode.Values, n => n.StepType == NodeType.TargetMailed);
            WorkFlowInstance wi = new WorkFlowInstance(m_Pd);

            Assert.True(wi.Advance(m_Start, Guid.Empty));
            // With two choices, an empty choice is refused and c stays current. The key of the
            // choice containing d is needed instead.
            Assert.False(wi.Advance(c, Guid.Empty));
            Assert.Equal(new[] { c }, wi.CurrentSteps);

            Guid toD = wi.GetNextSteps(c).Single(kv => kv.Value.Contains(d)).Key;
            Assert.True(wi.Advance(c, toD));
            Assert.Equal(new[] { d }, wi.CurrentSteps);

            // This join does not wait for x, which was never taken, so d goes straight on to the
            // end.
            Assert.True(wi.Advance(d, Guid.Empty));
            Assert.True(wi.IsCompleted);
            Assert.Equal(new[] { m_Start, c, d, m_End }, wi.TakenSteps);
        }
    }
}

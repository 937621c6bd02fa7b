/*
 * Simulates a run of a process definition so a tester can walk a workflow step by step. The state
 * is the set of current real steps, the ordered history of visited steps, and the joins that have
 * received some of their incoming lines. Advance removes a current step and hands the target of
 * the chosen line to Arrive. Arrive records real nodes, parks at TargetMailed nodes, and passes
 * through any other node to all of its outputs. ReleaseJoins then forwards every parked join that
 * IsAwaited shows nothing can still reach.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WorkFlowDefinition;

namespace WorkFlowTest
{
    /// <summary>
    /// 流程的一个测试实例：从开始步骤起，由测试者逐步推进，直到结束步骤
    /// </summary>
    public class WorkFlowInstance
    {
        #region 变量定义
        /// <summary>
        /// 流程定义
        /// </summary>
        private ProcessDefinition m_ProcDef;
        /// <summary>
        /// 实例当前所在的步骤
        /// </summary>
        private List<Guid> m_CurrentSteps = new List<Guid>();
        /// <summary>
        /// 已走过的步骤（按先后顺序）
        /// </summary>
        private List<Guid> m_TakenSteps = new List<Guid>();
        /// <summary>
        /// 合并节点 → 已到达的输入连线
        /// </summary>
        private Dictionary<Guid, List<Guid>> m_JoinArrivals = new Dictionary<Guid, List<Guid>>();
        /// <summary>
        /// 是否已到达结束步骤
        /// </summary>
        private bool m_IsCompleted;
        #endregion

        /// <summary>
        /// 创建实例，并停在开始步骤
        /// </summary>
        public WorkFlowInstance(ProcessDefinition procDef)
        {
            m_ProcDef = procDef;
            // The start is the first FreeSend node in the dictionary's enumeration order. If there
            // is none, the instance has no current step.
            foreach (Node node in m_ProcDef.GraphNode.Values)
            {
                if (node.StepType == NodeType.FreeSend)
                {
                    // Guid.Empty stands for the arriving line, since no line leads into the start.
                    Arrive(node.NodeID, Guid.Empty);
                    break;
                }
            }
        }

        #region 属性
        /// <summary>
        /// 实例当前所在的步骤
        /// </summary>
        public List<Guid> CurrentSteps
        {
            get { return m_CurrentSteps; }
        }

        /// <summary>
        /// 已走过的步骤（按先后顺序）
        /// </summary>
        public List<Guid> TakenSteps
        {
            get { return m_TakenSteps; }
        }

        /// <summary>
        /// 正在等待的合并节点及其已到达的输入连线
        /// </summary>
        public Dictionary<Guid, List<Guid>> JoinArrivals
        {
            get { return m_JoinArrivals; }
        }

        /// <summary>
        /// 是否已到达结束步骤
        /// </summary>
        public bool IsCompleted
        {
            get { return m_IsCompleted; }
        }
        #endregion

        #region 流转规则
        /// <summary>
        /// 两端都已连接、且在指定端口连着该节点的连线（port 0：从该节点出发；1：进入该节点）
        /// </summary>
        public List<Guid> GetLines(Guid nodeID, int port)
        {
            List<Guid> lines = new List<Guid>();
            foreach (Guid lineID in m_ProcDef.GraphRelation.Keys)
            {
                Guid[] ends = m_ProcDef.GraphRelation[lineID].GetLineJoints(lineID);
                // ends[0] is the line's source and ends[1] its target, so 1 - port picks the
                // opposite end. Lines whose opposite end is unset are skipped; for example, port 1
                // returns the lines entering nodeID from a connected source.
                if (ends[port] == nodeID && ends[1 - port] != Guid.Empty)
                {
                    lines.Add(lineID);
                }
            }
            return lines;
        }

        /// <summary>
        /// 步骤的下一步：出发连线 → 经由该连线（穿过分支、合并节点）到达的真实步骤
        /// </summary>
        public Dictionary<Guid, List<Guid>> GetNextSteps(Guid stepID)
        {
            Dictionary<Guid, List<Guid>> nextSteps = new Dictionary<Guid, List<Guid>>();
            foreach (Guid lineID in GetLines(stepID, 0))
            {
                // Keys come from GraphRelation, so Add never meets a duplicate. A line into a
                // branch node lists every real step behind it.
                nextSteps.Add(lineID, GetRealSteps(GetTarget(lineID)));
            }
            return nextSteps;
        }

        /// <summary>
        /// 沿连线推进步骤；lineID 为空时，只有一个下一步才直接走，否则返回 false 等待选择
        /// </summary>
        public bool Advance(Guid stepID, Guid lineID)
        {
            // With no line chosen, a single outgoing line is taken automatically. With zero or
            // several, false is returned and the state is left unchanged.
            if (lineID == Guid.Empty)
            {
                List<Guid> lines = GetLines(stepID, 0);
                if (lines.Count != 1)
                {
                    return false;
                }
                lineID = lines[0];
            }
            // Removing before Arrive matters when the line loops back to the same step. The
            // duplicate check would otherwise skip the add, and a later Remove would drop the
            // step.
            m_CurrentSteps.Remove(stepID);
            Arrive(GetTarget(lineID), lineID);
            // Runs after every move, because the moved step may have been the last path that could
            // still reach a waiting join.
            ReleaseJoins();
            return true;
        }

        /// <summary>
        /// 连线的目标节点
        /// </summary>
        private Guid GetTarget(Guid lineID)
        {
            return m_ProcDef.GraphRelation[lineID].GetLineJoints(lineID)[1];
        }

        /// <summary>
        /// 节点之后的真实步骤（虚拟节点向后穿过）
        /// </summary>
        private List<Guid> GetRealSteps(Guid nodeID)
        {
            List<Guid> steps = new List<Guid>();
            // Each path stops at its first RealNode; non-real nodes expand into all their outgoing
            // lines, so a branch to A and B gives [A, B].
            if (m_ProcDef.GraphNode[nodeID] is RealNode)
            {
                steps.Add(nodeID);
                return steps;
            }
            foreach (Guid lineID in GetLines(nodeID, 0))
            {
                steps.AddRange(GetRealSteps(GetTarget(lineID)));
            }
            return steps;
        }

        /// <summary>
        /// 实例沿连线到达节点：真实步骤成为当前步骤；分支走向全部输出；合并记下到达的输入，由 ReleaseJoins 放行
        /// </summary>
        private void Arrive(Guid nodeID, Guid lineID)
        {
            Node node = m_ProcDef.GraphNode[nodeID];
            if (node is RealNode)
            {
                // Parallel paths reaching the same step keep one entry here, while TakenSteps
                // records every arrival.
                if (!m_CurrentSteps.Contains(nodeID))
                {
                    m_CurrentSteps.Add(nodeID);
                }
                m_TakenSteps.Add(nodeID);
                // Reaching any Completed step marks completion, even if other current steps
                // remain.
                if (node.StepType == NodeType.Completed)
                {
                    m_IsCompleted = true;
                }
                return;
            }
            // A TargetMailed node holds the walk here. Each node gets one entry listing distinct
            // arriving lines, so a repeated arrival on the same line is recorded once.
            if (node.StepType == NodeType.TargetMailed)
            {
                if (!m_JoinArrivals.ContainsKey(nodeID))
                {
                    m_JoinArrivals.Add(nodeID, new List<Guid>());
                }
                if (!m_JoinArrivals[nodeID].Contains(lineID))
                {
                    m_JoinArrivals[nodeID].Add(lineID);
                }
                return;
            }
            // Any other non-real node forwards at once along every outgoing line.
            PassOn(nodeID);
        }

        /// <summary>
        /// 从节点的全部输出连线继续
        /// </summary>
        private void PassOn(Guid nodeID)
        {
            foreach (Guid lineID in GetLines(nodeID, 0))
            {
                Arrive(GetTarget(lineID), lineID);
            }
        }

        /// <summary>
        /// 放行合并：实例已没有能再到达它的分支（并行分支都已到达；互斥的路只等走了的那条）
        /// </summary>
        private void ReleaseJoins()
        {
            Guid readyID;
            do
            {
                readyID = Guid.Empty;
                // One join is released per pass and the scan restarts. PassOn can change
                // m_JoinArrivals while it is being enumerated, and it can make more joins ready.
                // The loop ends after a full pass finds none.
                foreach (Guid joinID in m_JoinArrivals.Keys)
                {
                    // Release needs no full set of inputs, only that nothing can still reach the
                    // join. For example, if inputs come from X and Y and only X was taken, once no
                    // current step can lead back, the join moves on with 1 of 2.
                    if (!IsAwaited(joinID))
                    {
                        readyID = joinID;
                        break;
                    }
                }
                if (readyID != Guid.Empty)
                {
                    // Removed before PassOn, so the join no longer counts as a source in IsAwaited
                    // and a later arrival starts a fresh entry.
                    m_JoinArrivals.Remove(readyID);
                    PassOn(readyID);
                }
            }
            while (readyID != Guid.Empty);
        }

        /// <summary>
        /// 实例的其他分支（当前步骤、别的等待中的合并）是否还能到达该合并
        /// </summary>
        private bool IsAwaited(Guid joinID)
        {
            // Breadth-first search from every current step and every other pending join; the join
            // itself is not a source.
            List<Guid> visited = new List<Guid>(m_CurrentSteps);
            foreach (Guid id in m_JoinArrivals.Keys)
            {
                if (id != joinID)
                {
                    visited.Add(id);
                }
            }
            Queue<Guid> queue = new Queue<Guid>(visited);
            while (queue.Count > 0)
            {
                foreach (Guid lineID in GetLines(queue.Dequeue(), 0))
                {
                    Guid target = GetTarget(lineID);
                    // A path from any source means a branch may still arrive, so the join keeps
                    // waiting.
                    if (target == joinID)
                    {
                        return true;
                    }
                    // Marking visited nodes stops the search from looping on cycles.
                    if (!visited.Contains(target))
                    {
                        visited.Add(target);
                        queue.Enqueue(target);
                    }
                }
            }
            // No source can reach the join any more, so ReleaseJoins forwards it.
            return false;
        }
        #endregion

        /// <summary>
        /// 在对话框中运行实例
        /// </summary>
        public void Run()
        {
            using (InstanceForm form = new InstanceForm(this))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// 节点的显示文字
        /// </summary>
        private string GetStepText(Guid nodeID)
        {
            Node node = m_ProcDef.GraphNode[nodeID];
            // An empty Text shows only Name; otherwise the result is "Text (Name)".
            return node.Text == "" ? node.Name : node.Text + " (" + node.Name + ")";
        }

        #region 测试对话框
        /// <summary>
        /// 测试运行对话框
        /// </summary>
        private class InstanceForm : Form
        {
            private WorkFlowInstance m_Instance;
            private ListBox lstCurrent = new ListBox();
            private ListBox lstNext = new ListBox();
            private ListBox lstTaken = new ListBox();
            private Button btnAdvance = new Button();
            private Button btnClose = new Button();
            private Label lblState = new Label();
            /// <summary>
            /// 当前步骤列表各行对应的步骤
            /// </summary>
            private List<Guid> m_StepIDs = new List<Guid>();
            /// <summary>
            /// 下一步列表各行对应的连线
            /// </summary>
            private List<Guid> m_LineIDs = new List<Guid>();

            public InstanceForm(WorkFlowInstance instance)
            {
                m_Instance = instance;
                Text = "流程测试";
                ClientSize = new Size(520, 400);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                MinimizeBox = false;
                StartPosition = FormStartPosition.CenterParent;
                AddLabel("当前步骤", 10, 10);
                AddLabel("可转到的下一步", 265, 10);
                AddLabel("已走过的步骤", 10, 190);
                lstCurrent.SetBounds(10, 30, 245, 120);
                lstNext.SetBounds(265, 30, 245, 120);
                lstTaken.SetBounds(10, 210, 500, 140);
                lblState.SetBounds(10, 160, 500, 20);
                btnAdvance.SetBounds(340, 365, 80, 25);
                btnAdvance.Text = "前进";
                btnClose.SetBounds(430, 365, 80, 25);
                btnClose.Text = "关闭";
                btnClose.DialogResult = DialogResult.Cancel;
                CancelButton = btnClose;
                Controls.AddRange(new Control[] { lstCurrent, lstNext, lstTaken, lblState, btnAdvance, btnClose });
                // Selecting a current step lists its options; double-clicking an option or
                // pressing the button advances.
                lstCurrent.SelectedIndexChanged += delegate { ShowNextSteps(); };
                lstNext.DoubleClick += delegate { AdvanceStep(); };
                btnAdvance.Click += delegate { AdvanceStep(); };
                RefreshInstance();
            }

            private void AddLabel(string text, int x, int y)
            {
                Label lbl = new Label();
                lbl.Text = text;
                lbl.SetBounds(x, y, 245, 18);
                Controls.Add(lbl);
            }

            /// <summary>
            /// 显示实例的当前步骤、等待中的合并和已走过的步骤
            /// </summary>
            private void RefreshInstance()
            {
                // Copied so the rows stay matched to step IDs even though Advance changes
                // CurrentSteps.
                m_StepIDs = new List<Guid>(m_Instance.CurrentSteps);
                lstCurrent.Items.Clear();
                foreach (Guid id in m_StepIDs)
                {
                    lstCurrent.Items.Add(m_Instance.GetStepText(id));
                }
                // Join rows come after the step rows, so their indices are at or past
                // m_StepIDs.Count. ShowNextSteps and AdvanceStep ignore them through that bound.
                foreach (Guid joinID in m_Instance.JoinArrivals.Keys)
                {
                    // Counts arrived lines against all connected incoming lines, e.g. 1/2; a join
                    // may be released before the count is full.
                    lstCurrent.Items.Add(string.Format("合并 {0}：等待分支 {1}/{2}", m_Instance.GetStepText(joinID),
                        m_Instance.JoinArrivals[joinID].Count, m_Instance.GetLines(joinID, 1).Count));
                }
                lstTaken.Items.Clear();
                foreach (Guid id in m_Instance.TakenSteps)
                {
                    // The count is read before adding, giving numbers from 1.
                    lstTaken.Items.Add(string.Format("{0}. {1}", lstTaken.Items.Count + 1, m_Instance.GetStepText(id)));
                }
                lblState.Text = m_Instance.IsCompleted ? "已到达结束步骤，流程测试完成。" : "选择当前步骤和下一步后点“前进”。";
                btnAdvance.Enabled = !m_Instance.IsCompleted;
                // Setting row 0 raises SelectedIndexChanged, which already lists the options; the
                // call below also covers an empty list.
                if (m_StepIDs.Count > 0)
                {
                    lstCurrent.SelectedIndex = 0;
                }
                ShowNextSteps();
            }

            /// <summary>
            /// 显示所选当前步骤可转到的下一步（经分支同时到达的步骤以“+”连接）
            /// </summary>
            private void ShowNextSteps()
            {
                lstNext.Items.Clear();
                m_LineIDs.Clear();
                int index = lstCurrent.SelectedIndex;
                // No selection, or a join row, leaves the options empty.
                if (index < 0 || index >= m_StepIDs.Count)
                {
                    return;
                }
                Dictionary<Guid, List<Guid>> nextSteps = m_Instance.GetNextSteps(m_StepIDs[index]);
                foreach (Guid lineID in nextSteps.Keys)
                {
                    List<string> names = nextSteps[lineID].ConvertAll(m_Instance.GetStepText);
                    lstNext.Items.Add(string.Join(" + ", names.ToArray()));
                    m_LineIDs.Add(lineID);
                }
                // A single option is preselected so the tester can advance at once; with several,
                // the tester must pick.
                if (m_LineIDs.Count == 1)
                {
                    lstNext.SelectedIndex = 0;
                }
            }

            /// <summary>
            /// 推进所选步骤
            /// </summary>
            private void AdvanceStep()
            {
                int index = lstCurrent.SelectedIndex;
                if (m_Instance.IsCompleted || index < 0 || index >= m_StepIDs.Count)
                {
                    return;
                }
                // No selected option passes Guid.Empty, letting Advance take a sole outgoing line
                // or refuse.
                Guid lineID = lstNext.SelectedIndex < 0 ? Guid.Empty : m_LineIDs[lstNext.SelectedIndex];
                // False means no line was chosen and the step has zero or several outgoing lines.
                if (!m_Instance.Advance(m_StepIDs[index], lineID))
                {
                    lblState.Text = "请先选择一个下一步。";
                    return;
                }
                RefreshInstance();
            }
        }
        #endregion
    }
}

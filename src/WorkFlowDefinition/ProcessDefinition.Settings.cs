/*
 * Provides the helpers behind the flow settings editors. A single shared step-picking dialog is
 * kept, along with the rule for which steps a node may point to. GenerateFreeSet builds free-flow
 * nodes from the steps checked in that dialog, reusing existing nodes where it can.
 * FixFlowPropSetting splits a control property table among the real steps. GenerateFreeSet relies
 * on SharpPad and SelectableSteps, while FixFlowPropSetting works only on GraphNode and
 * PropertySetting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 流程设置：控件属性、自由流程、转移列表编辑
    /// </summary>
    public partial class ProcessDefinition
    {
        #region 步骤勾选窗体
        /// <summary>
        /// Static, so one dialog instance is shared by every ProcessDefinition until InitSharpPad
        /// disposes it.
        /// </summary>
        static frmSelectSteps m_SharpPad;

        /// <summary>
        /// 自由流程与转移列表编辑共用的勾选窗体，保留到InitSharpPad
        /// </summary>
        internal static frmSelectSteps SharpPad
        {
            get
            {
                // A disposed dialog, for example one whose owner closed it, is replaced rather
                // than reused.
                if (m_SharpPad == null || m_SharpPad.IsDisposed)
                {
                    m_SharpPad = new frmSelectSteps();
                }
                return m_SharpPad;
            }
        }

        /// <summary>
        /// 清除编辑器保留的勾选窗体（打开流程后调用）
        /// </summary>
        public static void InitSharpPad()
        {
            if (m_SharpPad != null)
            {
                // Setting the field to null after Dispose makes the next SharpPad read build a
                // fresh dialog.
                m_SharpPad.Dispose();
                m_SharpPad = null;
            }
        }

        /// <summary>
        /// 可作为node下一步骤的步骤：除自身、开始步骤与自由流程节点外的实际步骤
        /// </summary>
        internal static List<Node> SelectableSteps(Node node)
        {
            List<Node> steps = new List<Node>();
            // Candidates come from the node's own flow, so steps of other flows never appear.
            foreach (Node n in node.Parent.GraphNode.Values)
            {
                // Step type 999 is excluded by number because that is the type GenerateFreeSet
                // gives its nodes.
                if (n is RealNode && n != node && n.StepType != NodeType.FreeSend && (int)n.StepType != 999)
                {
                    steps.Add(n);
                }
            }
            return steps;
        }
        #endregion

        #region 自由流程
        /// <summary>
        /// 自由流程设置：勾选开始步骤可自由发送到的步骤，返回步骤类型为999的节点
        /// </summary>
        /// <param name="provider">有编辑器服务时通过服务显示窗体，可为null</param>
        /// <param name="freeNodes">已有的自由流程节点，可为null</param>
        /// <param name="parentNode">主流程的开始步骤</param>
        public static Node[] GenerateFreeSet(IServiceProvider provider, Node[] freeNodes, Node parentNode)
        {
            // A null array becomes an empty one so that the loop and the cancel path both return a
            // non-null array.
            if (freeNodes == null)
            {
                freeNodes = new Node[0];
            }
            // 已有自由节点按其目标步骤索引
            Dictionary<Guid, Node> oldNodes = new Dictionary<Guid, Node>();
            foreach (Node fn in freeNodes)
            {
                // Each free node is keyed by the GUID stored as the name of the first tree node in
                // its transition list. If two nodes share a target, the later one overwrites the
                // earlier, so only one of them is found again.
                oldNodes[new Guid(((RealNode)fn).TransitionList.Nodes[0].Name)] = fn;
            }

            frmSelectSteps dlg = SharpPad;
            dlg.Text = "自由流程设置";
            // The existing targets are passed as the initial check state, so reopening the dialog
            // shows the current selection.
            dlg.SetSteps(SelectableSteps(parentNode), oldNodes.Keys);
            // On cancel the existing nodes are returned untouched, so nothing is created or
            // removed.
            if (dlg.ShowWith(provider) != DialogResult.OK)
                return freeNodes;

            List<Node> result = new List<Node>();
            // The result follows the dialog's checked order. A target still checked keeps its old
            // node object, a newly checked target gets a new node, and an unchecked target's node
            // is dropped.
            foreach (Node n in dlg.CheckedSteps)
            {
                Node fn;
                if (!oldNodes.TryGetValue(n.NodeID, out fn))
                {
                    // 新自由节点：转移列表记录目标步骤
                    RealNode rn = new RealNode(parentNode.Parent, Guid.NewGuid(), n.Name, (NodeType)999);
                    rn.Text = n.Text;
                    TreeView tv = new TreeView();
                    Root root = new Root(rn, n.NodeID.ToString(), n.StepName, n.Text, n.StepType);
                    TreeNode tn = new TreeNode(root.Text);
                    tn.Name = n.NodeID.ToString();
                    tn.Tag = root;
                    tv.Nodes.Add(tn);
                    rn.IsAdjust = false;
                    rn.TransitionList = new TreeViewManager.TreeViewData(tv);
                    fn = rn;
                }
                result.Add(fn);
            }
            return result.ToArray();
        }
        #endregion

        #region 控件属性
        /// <summary>
        /// 把流程控件设置表按步骤分给各实际步骤，并保存为流程的PropertySetting
        /// </summary>
        public void FixFlowPropSetting(DataTable table)
        {
            // Each RealNode gets its own table; other node kinds keep their current PropSetting.
            foreach (Node n in GraphNode.Values)
            {
                RealNode rn = n as RealNode;
                if (rn == null)
                    continue;
                string id = rn.NodeID.ToString();
                // Clone copies the columns but no rows, so a step without matching rows still gets
                // an empty table with the full schema.
                DataTable dt = table.Clone();
                foreach (DataRow row in table.Rows)
                {
                    // Rows match by string equality with the step GUID, so the StepID column must
                    // hold strings in the same Guid.ToString format.
                    if ((string)row[DatabaseManager.StepID] == id)
                    {
                        dt.ImportRow(row);
                    }
                }
                rn.PropSetting = new CtrolProperty(dt);
            }
            // The full table is stored as well, after every step has been given its own share.
            PropertySetting = table;
        }
        #endregion
    }
}

/*
 * Rebuilds the transition lists of real workflow steps from the lines drawn between graph nodes.
 * CreateNextStepsByRelation starts from one node. GetRealNodes walks incoming lines backward past
 * non-real nodes to the real steps that feed that node, and for each of those GetNextSteps walks
 * outgoing lines forward to the real steps it reaches. The targets found are merged with the tree
 * stored in the step's TransitionList: new targets are added, targets no longer reached are
 * dropped, and kept ones retain their nested content. ProcDef must be set first, since every
 * method reads its node and line maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WorkFlowDefinition;

namespace Layer
{
    internal class FlowConditionManager
    {
        /// <summary>
        /// Once set it stays set, because the setter ignores null.
        /// </summary>
        private ProcessDefinition m_ProcDef;

        public FlowConditionManager()
        {

        }

        public ProcessDefinition ProcDef
        {
            set
            {
                if (value == null)
                    return;

                m_ProcDef = value;
            }
        }
        /// <summary>
        /// 根据图形中的关系创建流程节点之间的直接关系
        /// </summary>
        public void CreateNextStepsByRelation(Guid nodeID)
        {
            if (nodeID == Guid.Empty)
                return;

            if (!m_ProcDef.GraphNode.ContainsKey(nodeID))
                return;

            // For a real node this is just that node; for any other node it is every real step
            // whose lines lead into it, possibly through further non-real nodes. A step reached by
            // two paths is listed twice and rebuilt twice, and the second pass finds nothing to
            // add or remove.
            List<Guid> lisRealNodes = GetRealNodes(nodeID);

            if (lisRealNodes.Count == 0)
                return;

            foreach (Guid wRealNodeId in lisRealNodes)
            {
                List<Guid> lisSteps = GetNextSteps(wRealNodeId);
                //create a new TreeView to hold the flow condition.
                RealNode realNode = m_ProcDef.GraphNode[wRealNodeId] as RealNode;
                // The TreeView is only a scratch container for building the list; it is wrapped in
                // a TreeViewData and stored on the step at the end.
                TreeView treeView = new TreeView();
                // With no outgoing real steps the list is replaced by an empty tree, which
                // discards any stored conditions.
                if (lisSteps.Count == 0)
                {
                    realNode.IsAdjust = false;
                    realNode.TransitionList = new TreeViewManager.TreeViewData(treeView);
                    // Goes on with the next real node, so each of them gets its list rebuilt.
                    continue;
                }

                TreeViewManager.TreeViewData dataOld = realNode.TransitionList;

                // Loads the stored list into the scratch tree so that kept targets keep their
                // nested nodes; stored data whose Nodes is null starts from an empty tree.
                if (dataOld.Nodes != null)
                {
                    TreeViewManager.LoadTreeViewData(treeView, dataOld, realNode);
                }

                List<Guid> lisData = new List<Guid>();
                if (treeView.Nodes.Count > 0)
                {
                    foreach (TreeNode wTreeNode in treeView.Nodes)
                    {
                        // Each top-level node's Name holds the target step's id as text; a name
                        // that does not parse as a Guid makes this constructor throw
                        // FormatException.
                        lisData.Add(new Guid(wTreeNode.Name));
                    }
                }

                // lisAll is the union of current targets first, then stored targets that are no
                // longer reached. For example, stored A, B and current B, C give B, C, A: C is
                // added, A is removed and B keeps its subtree.
                List<Guid> lisAll = new List<Guid>();
                lisAll.AddRange(lisSteps);

                foreach (Guid wData in lisData)
                {
                    if (!lisSteps.Contains(wData))
                        lisAll.Add(wData);
                }

                foreach (Guid wData in lisAll)
                {
                    if (lisSteps.Contains(wData))
                    {
                        if (!lisData.Contains(wData))
                        {
                            // A new target becomes a top-level node whose Name is the target id,
                            // so the next rebuild can match it. Its Tag carries a Root built from
                            // the source step and the target's step name, text and type.
                            Root root = new Root(m_ProcDef.GraphNode[wRealNodeId], wData.ToString(), m_ProcDef.GraphNode[wData].StepName, m_ProcDef.GraphNode[wData].Text, m_ProcDef.GraphNode[wData].StepType);
                            TreeNode node = new TreeNode(root.Text);
                            node.Name = wData.ToString();
                            node.Tag = root;
                            treeView.Nodes.Add(node);
                        }
                    }
                    else
                    {
                        if (lisData.Contains(wData))
                        {
                            // With false, Find searches only top-level nodes, and every match is
                            // removed, so duplicate entries for one id go together.
                            TreeNode[] nodes = treeView.Nodes.Find(wData.ToString(), false);
                            if (nodes.Length > 0)
                            {
                                for (int i = 0; i < nodes.Length; i++)
                                {
                                    treeView.Nodes.Remove(nodes[i]);
                                }
                            }
                        }
                    }
                }

                // IsAdjust is cleared on every rebuilt step, in both the empty case and the merged
                // case.
                realNode.IsAdjust = false;
                realNode.TransitionList = new TreeViewManager.TreeViewData(treeView);

            }
        }

        private List<Guid> GetNextSteps(Guid guid)
        {
            List<Guid> lisNextSteps = new List<Guid>();

            // Follows lines leaving guid. Non-real nodes are walked through recursively until real
            // steps are reached. A cycle made only of non-real nodes recurses without end; a step
            // reachable by two paths is listed once.
            foreach (Guid id in m_ProcDef.GraphRelation.Keys)
            {
                Guid[] guids = m_ProcDef.GraphRelation[id].GetLineJoints(id);
                // Index 0 of the joints is used as a line's start and index 1 as its end; a line
                // whose end is Guid.Empty is skipped.
                if (guids[0] == guid)
                {
                    if (guids[1] != Guid.Empty)
                    {
                        if (m_ProcDef.GraphNode[guids[1]] is RealNode)
                        {
                            lisNextSteps.Add(guids[1]);
                        }
                        else
                        {
                            lisNextSteps.AddRange(GetNextSteps(guids[1]));
                        }
                    }
                }
            }

            return lisNextSteps.Distinct().ToList();
        }

        /// <summary>
        /// Backward counterpart of GetNextSteps: it follows lines ending at guid and, unlike
        /// GetNextSteps, keeps duplicates.
        /// </summary>
        private List<Guid> GetRealNodes(Guid guid)
        {
            List<Guid> lisRealNodes = new List<Guid>();

            // A real node is its own source, so the walk stops here without looking at any lines.
            if (m_ProcDef.GraphNode[guid] is RealNode)
            {
                lisRealNodes.Add(guid);
                return lisRealNodes;
            }

            foreach (Guid id in m_ProcDef.GraphRelation.Keys)
            {
                Guid[] guids = m_ProcDef.GraphRelation[id].GetLineJoints(id);
                if (guids[1] == guid)
                {
                    if (guids[0] != Guid.Empty)
                    {
                        if (m_ProcDef.GraphNode[guids[0]] is RealNode)
                        {
                            lisRealNodes.Add(guids[0]);
                        }
                        else
                        {
                            lisRealNodes.AddRange(GetRealNodes(guids[0]));
                        }
                    }
                }
            }

            return lisRealNodes;
        }
    }
}

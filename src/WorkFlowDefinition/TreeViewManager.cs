/*
 * Defines Root, the serializable entry for one transition, and converts TreeView node trees to and
 * from serializable snapshots. Snapshot recurses through the TreeNodeData constructor, copying
 * each node's Name, Text, Tag and children. LoadTreeViewData clears a TreeView and rebuilds it
 * depth-first from a snapshot. Root's Parent is not serialized, so loading sets it again on every
 * Root tag found at any depth.
 */
using System;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    #region 转移项

    /// <summary>
    /// 转移列表中的一项：当前步骤（Parent）转到的目标步骤
    /// </summary>
    [Serializable]
    public class Root
    {
        /// <summary>
        /// Left out of serialization, so after deserializing it stays null until AddNodes assigns
        /// it.
        /// </summary>
        [NonSerialized]
        private Node m_Parent;
        /// <summary>
        /// Holds a NodeID as a string; TransitionListEditor fills it with NodeID.ToString().
        /// </summary>
        private string m_TargetID;
        private string m_StepName;
        private string m_Text;
        private NodeType m_StepType;

        public Root(Node parent, string targetId, string stepName, string text, NodeType stepType)
        {
            m_Parent = parent;
            m_TargetID = targetId;
            m_StepName = stepName;
            m_Text = text;
            m_StepType = stepType;
        }

        /// <summary>
        /// 当前步骤（不保存，载入转移列表时重新设置）
        /// </summary>
        public Node Parent { get { return m_Parent; } set { m_Parent = value; } }

        /// <summary>
        /// 目标步骤的 NodeID
        /// </summary>
        public string TargetID { get { return m_TargetID; } }

        public string StepName { get { return m_StepName; } }

        public NodeType StepType { get { return m_StepType; } }

        /// <summary>
        /// 显示文本：目标步骤的文本，为空时取步骤名称
        /// </summary>
        public string Text { get { return string.IsNullOrEmpty(m_Text) ? m_StepName : m_Text; } }

        public override string ToString()
        {
            return Text;
        }
    }

    #endregion

    #region 树的快照

    /// <summary>
    /// TreeView 节点的可保存快照
    /// </summary>
    public static class TreeViewManager
    {
        /// <summary>
        /// 一个树节点的快照（Name 为目标步骤的 NodeID）
        /// </summary>
        [Serializable]
        public struct TreeNodeData
        {
            public string Name;
            public string Text;
            /// <summary>
            /// The reference is copied, so the snapshot and the TreeView share the same Root
            /// objects.
            /// </summary>
            public object Tag;
            /// <summary>
            /// A snapshot built from a TreeNode never has null here: a node with no children gets
            /// an empty array.
            /// </summary>
            public TreeNodeData[] Nodes;

            public TreeNodeData(TreeNode node)
            {
                Name = node.Name;
                Text = node.Text;
                Tag = node.Tag;
                Nodes = Snapshot(node.Nodes);
            }
        }

        /// <summary>
        /// 整个 TreeView 的快照；默认值的 Nodes 为 null
        /// </summary>
        [Serializable]
        public struct TreeViewData
        {
            public TreeNodeData[] Nodes;

            public TreeViewData(TreeView treeView)
            {
                Nodes = Snapshot(treeView.Nodes);
            }

            public override string ToString()
            {
                // Null and empty snapshots show the same text, so removing every transition reads
                // as unset.
                return Nodes == null || Nodes.Length == 0 ? "未设置" : "．．．";
            }
        }

        private static TreeNodeData[] Snapshot(TreeNodeCollection nodes)
        {
            // An empty collection gives an empty array, not null.
            TreeNodeData[] data = new TreeNodeData[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                data[i] = new TreeNodeData(nodes[i]);
            }
            return data;
        }

        /// <summary>
        /// 按快照重建 treeView 的节点；转移项的 Parent 设为 node
        /// </summary>
        public static void LoadTreeViewData(TreeView treeView, TreeViewData data, RealNode node)
        {
            // Clearing first makes a load replace the existing nodes rather than add to them.
            treeView.Nodes.Clear();
            AddNodes(treeView.Nodes, data.Nodes, node);
        }

        private static void AddNodes(TreeNodeCollection nodes, TreeNodeData[] data, RealNode parent)
        {
            // Null arrays occur in a default TreeViewData; nothing is added.
            if (data == null)
            {
                return;
            }
            foreach (TreeNodeData d in data)
            {
                TreeNode tn = new TreeNode(d.Text);
                tn.Name = d.Name;
                tn.Tag = d.Tag;
                Root root = d.Tag as Root;
                if (root != null)
                {
                    // This changes the Root object held in the snapshot itself, since Tag was
                    // copied by reference.
                    root.Parent = parent;
                }
                // Children are built before the node is added to its collection.
                AddNodes(tn.Nodes, d.Nodes, parent);
                nodes.Add(tn);
            }
        }
    }

    #endregion
}

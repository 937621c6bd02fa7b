/*
 * Lets a property grid edit a step's transition list in a modal dialog. The stored TreeViewData
 * snapshot is rebuilt into a scratch TreeView, and the names of its top-level nodes become the
 * pre-checked step IDs in the shared step-selection dialog. After OK, the tree is matched to the
 * checked steps and snapshotted again. Steps that stay checked keep their existing entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 转移列表编辑器：勾选当前步骤的下一步骤
    /// </summary>
    public class TransitionListEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Only a RealNode is edited; a null context or any other instance returns the value
            // unchanged.
            RealNode node = context == null ? null : context.Instance as RealNode;
            if (node == null)
                return value;

            // A default TreeViewData has null Nodes, so loading is skipped and the tree starts
            // empty.
            TreeViewManager.TreeViewData data = (TreeViewManager.TreeViewData)value;
            TreeView treeView = new TreeView();
            if (data.Nodes != null)
            {
                TreeViewManager.LoadTreeViewData(treeView, data, node);
            }
            List<Guid> oldIds = new List<Guid>();
            foreach (TreeNode tn in treeView.Nodes)
            {
                // Each top-level Name must be a Guid string holding the target NodeID; any other
                // format makes the Guid constructor throw.
                oldIds.Add(new Guid(tn.Name));
            }

            // The dialog is a shared instance, so SetSteps runs before every showing to replace
            // the list left from earlier use.
            frmSelectSteps dlg = ProcessDefinition.SharpPad;
            dlg.Text = "转移列表";
            dlg.SetSteps(ProcessDefinition.SelectableSteps(node), oldIds);
            if (dlg.ShowWith(provider) != DialogResult.OK)
                return value;

            List<Guid> newIds = new List<Guid>();
            foreach (Node n in dlg.CheckedSteps)
            {
                newIds.Add(n.NodeID);
                // Only steps not already in the tree get a new Root; existing nodes keep their tag
                // and any child nodes.
                if (!oldIds.Contains(n.NodeID))
                {
                    Root root = new Root(node, n.NodeID.ToString(), n.StepName, n.Text, n.StepType);
                    TreeNode tn = new TreeNode(root.Text);
                    tn.Name = n.NodeID.ToString();
                    tn.Tag = root;
                    treeView.Nodes.Add(tn);
                }
            }
            // 去掉取消勾选的步骤，保留其余已有的设置
            for (int i = treeView.Nodes.Count - 1; i >= 0; i--)
            {
                // Walking from the end keeps the indices still to be visited valid while nodes are
                // removed.
                if (!newIds.Contains(new Guid(treeView.Nodes[i].Name)))
                {
                    treeView.Nodes.RemoveAt(i);
                }
            }
            // 由属性表设置新值时，Layer据此画线或删线
            node.IsAdjust = true;
            // Returns a new snapshot of the updated tree rather than the incoming value.
            return new TreeViewManager.TreeViewData(treeView);
        }
    }
}

/*
 * Tests for the step settings of a workflow definition. They cover building and repairing per-step
 * control-setting tables, spreading a flow-wide table over its steps, collecting form controls,
 * the settings form, and the UI type editors for free-send sets and transition lists. Editors run
 * through EditorHost, which stands in for the property grid: it returns itself as the editor
 * service and hands every dialog to an Answer callback, usually built by Tick. Steps come from
 * Step, which registers them in GraphNode, and tables from Rows, whose arrays follow the column
 * order step id, step name, CtrlName, caption, Visible, Editable, Required.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using WorkFlowDefinition;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        #region 辅助

        /// <summary>
        /// 属性表的替身：编辑上下文与编辑器服务，ShowDialog 交给 Answer
        /// </summary>
        class EditorHost : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            /// <summary>
            /// Returned as the context's Instance, so an editor sees it as the object whose
            /// property is being edited.
            /// </summary>
            public object Target;
            public Func<Form, DialogResult> Answer;
            public object Instance { get { return Target; } }
            public IContainer Container { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
            /// <summary>
            /// An editor asking for IWindowsFormsEditorService gets this host, so its ShowDialog
            /// lands in Answer instead of opening a modal window; every other service is null.
            /// </summary>
            public object GetService(Type t) { return t == typeof(IWindowsFormsEditorService) ? this : null; }
            public DialogResult ShowDialog(Form f) { return Answer(f); }
            public void CloseDropDown() { }
            public void DropDownControl(Control c) { }
        }

        /// <summary>
        /// 在勾选窗体中只勾选给定文本的步骤，按确定
        /// </summary>
        static Func<Form, DialogResult> Tick(params string[] texts)
        {
            return f =>
            {
                // Single throws unless the form has exactly one checked list, and the cast assumes
                // its items are strings.
                CheckedListBox lst = f.Controls.OfType<CheckedListBox>().Single();
                for (int i = 0; i < lst.Items.Count; i++)
                {
                    // Every item is set explicitly, so items not named are unchecked even if the
                    // editor pre-ticked them.
                    lst.SetItemChecked(i, texts.Contains((string)lst.Items[i]));
                }
                return DialogResult.OK;
            };
        }

        static RealNode Step(ProcessDefinition pd, NodeType type, string text)
        {
            RealNode n = new RealNode(pd, Guid.NewGuid(), text, type);
            n.Text = text;
            // Every step is wired to the definition's ChangePropertyValue in the same way, so
            // property changes made on the node reach the definition.
            n.PropertyValueChanged += pd.ChangePropertyValue;
            pd.GraphNode.Add(n.NodeID, n);
            return n;
        }

        static DataTable Rows(params object[][] rows)
        {
            DataTable dt = DatabaseManager.CreateComponetSettingTable();
            foreach (object[] r in rows)
            {
                // Each array must match the table's columns in count and order, or Rows.Add fails
                // or fills the wrong columns.
                dt.Rows.Add(r);
            }
            return dt;
        }

        #endregion

        [Fact]
        public void FixStepTable_KeepsSettingsOfRemainingControls()
        {
            // items[0] holds control names and items[1] their captions, index for index.
            string[][] items = { new[] { "txtA", "txtB" }, new[] { "甲", "乙" } };
            DataTable old = Rows(new object[] { "old", "旧", "txtA", "A", false, false, true },
                                 new object[] { "old", "旧", "txtGone", "X", false, false, true });

            DataTable dt = DatabaseManager.FixStepComponetSettingTable(items, old, "s1", "审批");

            Assert.Equal(new[] { "txtA", "txtB" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["CtrlName"]));
            // txtA keeps its old Visible, Editable and Required flags (false, false, true). Its
            // step id, step name and caption are replaced with the new ones, and the row for
            // txtGone, no longer a control, is dropped.
            Assert.Equal(new object[] { "s1", "审批", "txtA", "甲", false, false, true }, dt.Rows[0].ItemArray);
            // A control with no old row gets the defaults: visible, editable and not required.
            Assert.Equal(new object[] { "s1", "审批", "txtB", "乙", true, true, false }, dt.Rows[1].ItemArray);
            // 步骤还没有设置表时取默认值
            Assert.Equal(new object[] { "s2", "单步", "txtA", "甲", true, true, false },
                DatabaseManager.FixStepComponetSettingTable(items, null, "s2", "单步").Rows[0].ItemArray);
        }

        [Fact]
        public void FixFlowPropSetting_GivesEachStepOnlyItsRows()
        {
            // A is Task, B is Decision and C is Task; C gets its own table first so that the test
            // can check it is replaced.
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            RealNode a = Step(pd, NodeType.Task, "A");
            RealNode b = Step(pd, NodeType.Decision, "B");
            RealNode c = Step(pd, NodeType.Task, "C");
            c.PropSetting = new CtrolProperty(Rows(new object[] { c.NodeID.ToString(), "C", "txtA", "甲", true, true, true }));
            DataTable all = Rows(new object[] { a.NodeID.ToString(), "A", "txtA", "甲", false, true, false },
                                 new object[] { b.NodeID.ToString(), "B", "txtA", "甲", true, false, false },
                                 new object[] { a.NodeID.ToString(), "A", "txtB", "乙", true, true, true });

            pd.FixFlowPropSetting(all);

            // The definition keeps the passed table itself, not a copy.
            Assert.Same(all, pd.PropertySetting);
            // A's two rows come back in the order they appear in the flow-wide table.
            Assert.Equal(new[] { "txtA", "txtB" }, a.PropSetting.PropTable.Rows.Cast<DataRow>().Select(r => (string)r["CtrlName"]));
            Assert.False((bool)a.PropSetting.PropTable.Rows[0]["Visible"]);
            // B received only its one row, whose Editable is false.
            Assert.Single(b.PropSetting.PropTable.Rows.Cast<DataRow>(), r => !(bool)r["Editable"]);
            // 表中没有的步骤，原有设置被清掉
            Assert.Empty(c.PropSetting.PropTable.Rows);
        }

        [Fact]
        public void GetYwCtrlItems_TakesOnlySelectedControlTypes()
        {
            TextBox t = new TextBox { Name = "txtA", AccessibleName = "金额" };
            CheckBox k = new CheckBox { Name = "chkB", Text = "加急" };
            Label l = new Label { Name = "lblC", Text = "说明" };
            // The order here (text box, label, check box) fixes the order of the results.
            ComponentCollection cc = new ComponentCollection(new IComponent[] { t, l, k });

            string[][] items = GlobalVars.GetYwCtrlItems(cc, YwCtrlType.StepItem, new ProcessDefinition(Guid.Empty, null).WfConfig.SelCtrls);

            // The default selected types take the text box and the check box and skip the label.
            // The text box's caption comes from AccessibleName and the check box's from Text.
            Assert.Equal(new[] { "txtA", "chkB" }, items[0]);
            Assert.Equal(new[] { "金额", "加急" }, items[1]);
            // A null collection with no types still returns two empty arrays rather than null.
            string[][] none = GlobalVars.GetYwCtrlItems(null, YwCtrlType.StepItem, new Type[0]);
            Assert.Empty(none[0]);
            Assert.Empty(none[1]);
        }

        [Fact]
        public void FormComponentSetting_ReturnsEditedTableOnOK()
        {
            WorkFlowConfig cfg = new ProcessDefinition(Guid.Empty, null).WfConfig;
            CtrolProperty cp = new CtrolProperty(Rows(new object[] { "s1", "A", "txtA", "甲", true, true, false }));
            cp.Config = cfg;
            FormComponentSetting fs = new FormComponentSetting();
            fs.PropertySetting = cp;
            fs.Show();
            DataGridView grid = fs.Controls.OfType<DataGridView>().Single();
            // Required starts false in the only row.
            grid.CurrentCell = grid.Rows[0].Cells["Required"];
            // 用户勾选：单元格处于编辑状态时按确定
            grid.BeginEdit(false);
            ((IDataGridViewEditingCell)grid.CurrentCell).EditingCellFormattedValue = true;
            // Marks the cell dirty without committing it, so the OK click itself must push the
            // pending edit into the table.
            grid.NotifyCurrentCellDirty(true);
            fs.Controls.OfType<Button>().First(btn => btn.Text == "确定").PerformClick();
            // The form is disposed before the asserts, so its PropertySetting must stay readable
            // afterwards.
            fs.Dispose();

            Assert.True((bool)fs.PropertySetting.PropTable.Rows[0]["Required", DataRowVersion.Current]);
            // The original CtrolProperty is unchanged, so the form returns a separate table; only
            // the Config object is shared.
            Assert.False((bool)cp.PropTable.Rows[0]["Required"]);
            Assert.Same(cfg, fs.PropertySetting.Config);
        }

        [Fact]
        public void GenerateFreeSet_ReturnsStep999NodesAndKeepsExistingOnes()
        {
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            RealNode start = Step(pd, NodeType.FreeSend, "开始");
            RealNode b = Step(pd, NodeType.Task, "B");
            RealNode c = Step(pd, NodeType.Decision, "C");
            EditorHost host = new EditorHost { Answer = Tick("B") };

            // The first call has no existing set and ticks only B.
            Node[] set1 = ProcessDefinition.GenerateFreeSet(host, null, start);
            host.Answer = Tick("B", "C");
            Node[] set2 = ProcessDefinition.GenerateFreeSet(host, set1, start);
            host.Answer = f => DialogResult.Cancel;

            // The one new node has step type 999, and its transition list names B by its id.
            Assert.Equal(999, (int)set1.Single().StepType);
            Assert.Equal(b.NodeID.ToString(), ((RealNode)set1[0]).TransitionList.Nodes.Single().Name);
            Assert.Equal(2, set2.Length);
            // The second call keeps the existing node instance and adds one for the newly ticked
            // C.
            Assert.Same(set1[0], set2[0]);
            Assert.Equal(c.NodeID.ToString(), ((RealNode)set2[1]).TransitionList.Nodes[0].Name);
            // Cancelling with an existing set returns that very array instead of a copy.
            Assert.Same(set2, ProcessDefinition.GenerateFreeSet(host, set2, start));
            // 取消且尚无设置时返回空数组（FreeSendSet.FreeNode 不接受 null）
            Assert.Empty(ProcessDefinition.GenerateFreeSet(host, null, start));
        }

        [Fact]
        public void TransitionListEditor_TicksNextStepsAndRaisesTransitionListChanged()
        {
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            RealNode a = Step(pd, NodeType.Task, "A");
            RealNode b = Step(pd, NodeType.Task, "B");
            RealNode c = Step(pd, NodeType.Completed, "C");
            Step(pd, NodeType.FreeSend, "开始");
            int changed = 0;
            // Each raise must carry A's id; the counter shows how many edits reached the
            // definition.
            pd.TransitionListChanged += (s, id) => { Assert.Equal(a.NodeID, id); changed++; };
            PropertyDescriptor pdTrans = TypeDescriptor.GetProperties(a)["TransitionList"];
            UITypeEditor editor = (UITypeEditor)pdTrans.GetEditor(typeof(UITypeEditor));
            EditorHost host = new EditorHost { Target = a };
            host.Answer = f =>
            {
                // 开始步骤与自身不在列表中
                Assert.Equal(new[] { "B", "C" }, f.Controls.OfType<CheckedListBox>().Single().Items.Cast<string>());
                return Tick("B", "C")(f);
            };

            // 像 FlowConditionManager 一样先关掉 IsAdjust：编辑器须重新打开
            a.IsAdjust = false;
            // SetValue with the editor's result is what the property grid does; the editor itself
            // only returns the edited list.
            pdTrans.SetValue(a, editor.EditValue(host, host, a.TransitionList));
            // Saves the Tag of the entry for C, so the test can check that the second edit reuses
            // it.
            Root rootC = (Root)a.TransitionList.Nodes[1].Tag;
            host.Answer = Tick("C");
            pdTrans.SetValue(a, editor.EditValue(host, host, a.TransitionList));

            // Each of the two edits raises TransitionListChanged exactly once.
            Assert.Equal(2, changed);
            TreeViewManager.TreeNodeData only = a.TransitionList.Nodes.Single();
            Assert.Equal(c.NodeID.ToString(), only.Name);
            // After B is unticked, the remaining entry for C is the same Tag object, so kept
            // entries are not rebuilt.
            Assert.Same(rootC, only.Tag);
        }

        [Fact]
        public void TransitionList_TickDrawsLinesInsertsJoinUntickRemoves()
        {
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            // The manager builds shapes, lines and nodes in pd; each CreateShape returns the new
            // step's id.
            Layer.WorkFlowManager wfm = new Layer.WorkFlowManager(p => p);
            wfm.ProcDef = pd;
            // 与 Layer.pd_TransitionListChanged 相同
            pd.TransitionListChanged += (s, id) => wfm.CreateShapeByCondition(id);
            Guid a = wfm.CreateShape((int)NodeType.Task, 100, 100);
            Guid b = wfm.CreateShape((int)NodeType.Task, 300, 100);
            Guid c = wfm.CreateShape((int)NodeType.Decision, 200, 300);
            pd.GraphNode[a].Text = "A";
            pd.GraphNode[b].Text = "B";
            pd.GraphNode[c].Text = "C";
            EditorHost host = new EditorHost();
            // Drives the transition-list editor exactly as the property grid would, ticking only
            // the named steps on node id.
            void Edit(Guid id, params string[] next)
            {
                RealNode n = (RealNode)pd.GraphNode[id];
                PropertyDescriptor prop = TypeDescriptor.GetProperties(n)["TransitionList"];
                host.Target = n;
                host.Answer = Tick(next);
                prop.SetValue(n, ((UITypeEditor)prop.GetEditor(typeof(UITypeEditor))).EditValue(host, host, n.TransitionList));
            }
            bool Linked(Guid from, Guid to)
            {
                // True when some line's joints, in order, run from the first id to the second.
                return pd.GraphRelation.Any(kv => kv.Value.GetLineJoints(kv.Key).SequenceEqual(new[] { from, to }));
            }

            Edit(a, "C");
            Assert.True(Linked(a, c));

            // C 只能有一条入线：第二个前驱经插入的合并节点接入
            Edit(b, "C");
            Guid j = pd.GraphNode.Values.Single(n => n.StepType == NodeType.TargetMailed).NodeID;
            Assert.True(Linked(a, j) && Linked(b, j) && Linked(j, c));
            // The direct line from A to C is replaced, not kept alongside the join.
            Assert.False(Linked(a, c));

            // Unticking everything for B removes only B's line into the join; A's line to it
            // stays, and the join node is left in place.
            Edit(b);
            Assert.False(Linked(b, j));
            Assert.True(Linked(a, j));
        }
    }
}

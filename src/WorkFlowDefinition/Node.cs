/*
 * Step objects shown in the property grid. Each appearance setter stores the new value and raises
 * PropertyValueChanged with the node's ID only when the value actually changes, so re-setting an
 * equal value is silent. DisplayLocation also honours a one-shot IsLocChanged flag that lets
 * program code move a step without an event. RealNode adds a transition list, whose setter
 * notifies unless IsAdjust is off, and per-step control settings. NodeComparer orders steps top to
 * bottom, then left to right.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace WorkFlowDefinition
{
    #region 步骤类型

    /// <summary>
    /// 步骤类型：数值即工具箱模板序号（保存在文件中）。自由流程节点的类型为999
    /// </summary>
    public enum NodeType
    {
        /// <summary>开始</summary>
        FreeSend = 0,
        /// <summary>分支（虚拟节点）</summary>
        SourceMailed = 1,
        /// <summary>合并（虚拟节点）</summary>
        TargetMailed = 2,
        /// <summary>单步</summary>
        Task = 3,
        /// <summary>审批</summary>
        Decision = 4,
        /// <summary>传阅</summary>
        Visual = 5,
        /// <summary>通知</summary>
        Notify = 6,
        /// <summary>全部应答</summary>
        AllResponse = 7,
        /// <summary>各自应答</summary>
        EachResponse = 8,
        /// <summary>条件应答</summary>
        ConditionResponse = 9,
        /// <summary>投票</summary>
        Vote = 10,
        /// <summary>计分</summary>
        Score = 11,
        /// <summary>内部子流程</summary>
        SubFlowSplit = 12,
        /// <summary>外部子流程</summary>
        ExternalProcess = 13,
        /// <summary>结束</summary>
        Completed = 14,
        /// <summary>子流程合并（无模板）</summary>
        SubFlowJoin = 15
    }

    #endregion

    #region 节点

    /// <summary>
    /// 流程步骤：属性表中显示的步骤属性。用户修改属性时引发 PropertyValueChanged，
    /// 由 ProcessDefinition.ChangePropertyValue 同步到同一 NodeID 的图元
    /// </summary>
    [Serializable]
    public class Node
    {
        #region 委托与事件

        /// <summary>
        /// 属性更改事件代理（与 BaseShape 的相同）
        /// </summary>
        public delegate void PropertyValueChangedEventHandler(object sender, Guid nodeId, string propertyName, object value);

        /// <summary>
        /// 读取属性值事件代理（与 BaseShape 的相同）
        /// </summary>
        public delegate object GetPropertyValueEventHandler(object sender, Guid nodeId, string propertyName);

        /// <summary>
        /// Handlers are not serialized, so a deserialized node has no subscribers until they are
        /// attached again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyValueChangedEventHandler PropertyValueChanged;

        [field: NonSerialized]
        public event GetPropertyValueEventHandler GetPropertyValue;

        protected void OnPropertyValueChanged(string propertyName, object value)
        {
            if (PropertyValueChanged != null)
            {
                PropertyValueChanged(this, m_NodeID, propertyName, value);
            }
        }

        #endregion

        #region 字段与构造

        /// <summary>
        /// Not serialized; after deserialization it stays null until the Parent setter is used.
        /// </summary>
        [NonSerialized]
        private ProcessDefinition m_Parent;
        private Guid m_NodeID;
        private string m_Name = string.Empty;
        private NodeType m_StepType;
        private string m_Text = string.Empty;
        private Font m_TextFont;
        private Color m_TextColor;
        private Color m_PenColor;
        private DashStyle m_PenStyle;
        private float m_PenWidth;
        private FillColor m_GraphColor;
        private Point m_DisplayLocation;
        /// <summary>
        /// Starts true so the first location edit raises the event.
        /// </summary>
        private bool m_IsLocChanged = true;     //下一次设置位置是否为用户修改

        public Node(ProcessDefinition parent, Guid id)
        {
            m_Parent = parent;
            m_NodeID = id;
        }

        /// <summary>
        /// Protected, so only subclasses supply a name and type. The public constructor leaves Name
        /// empty and StepType at its zero value, FreeSend.
        /// </summary>
        protected Node(ProcessDefinition parent, Guid id, string name, NodeType stepType)
            : this(parent, id)
        {
            m_Name = name;
            m_StepType = stepType;
        }

        #endregion

        #region 标识与类型

        [Browsable(false)]
        public Guid NodeID { get { return m_NodeID; } }

        [Category("通用"), DisplayName("名称"), Description("步骤的名称。")]
        public string Name { get { return m_Name; } }

        /// <summary>
        /// 步骤类型的名称（模板名）；没有模板的类型取步骤名称
        /// </summary>
        [Category("通用"), DisplayName("步骤"), Description("步骤类型的名称。")]
        public string StepName
        {
            get
            {
                // The row is chosen by the step type's value and column 2 holds the template name.
                // A type outside the table's rows falls back to Name; for example, with a 15-row
                // table, SubFlowJoin (15) shows its Name.
                string[,] cfg = ProcessDefinition.Config.NodeConfig;
                int t = (int)m_StepType;
                return t >= 0 && t < cfg.GetLength(0) ? cfg[t, 2] : m_Name;
            }
        }

        [Category("通用"), DisplayName("步骤类型"), Description("步骤的类型。")]
        public NodeType StepType { get { return m_StepType; } }

        /// <summary>
        /// Name and text joined by a newline give a two-line tooltip.
        /// </summary>
        [Browsable(false)]
        public string ToolTip { get { return m_Name + "\n" + m_Text; } }

        [Browsable(false)]
        public ProcessDefinition Parent { get { return m_Parent; } set { m_Parent = value; } }

        #endregion

        #region 外观（值改变时引发 PropertyValueChanged）

        [Category("文本"), DisplayName("文本内容"), Description("步骤上显示的文本。")]
        public string Text
        {
            get { return m_Text; }
            set { if (m_Text != value) { m_Text = value; OnPropertyValueChanged("Text", value); } }
        }

        [Category("文本"), DisplayName("文本字体"), Description("设置或获取文本字体。")]
        public Font TextFont
        {
            get { return m_TextFont; }
            // Equals(object, object) handles null on either side, so setting the first font or
            // clearing it still compares correctly.
            set { if (!Equals(m_TextFont, value)) { m_TextFont = value; OnPropertyValueChanged("TextFont", value); } }
        }

        [Category("文本"), DisplayName("文本颜色"), Description("设置或获取文本颜色。")]
        public Color TextColor
        {
            get { return m_TextColor; }
            set { if (m_TextColor != value) { m_TextColor = value; OnPropertyValueChanged("TextColor", value); } }
        }

        [Category("线"), DisplayName("颜色"), Description("设置或获取线的颜色。")]
        public Color PenColor
        {
            get { return m_PenColor; }
            set { if (m_PenColor != value) { m_PenColor = value; OnPropertyValueChanged("PenColor", value); } }
        }

        [Category("线"), DisplayName("线形"), Description("设置或获取线的格式。")]
        public DashStyle PenStyle
        {
            get { return m_PenStyle; }
            set { if (m_PenStyle != value) { m_PenStyle = value; OnPropertyValueChanged("PenStyle", value); } }
        }

        [Category("线"), DisplayName("线宽"), Description("设置或获取线的宽度。")]
        public float PenWidth
        {
            get { return m_PenWidth; }
            set { if (m_PenWidth != value) { m_PenWidth = value; OnPropertyValueChanged("PenWidth", value); } }
        }

        [Category("填充"), DisplayName("填充色"), Description("步骤图形的填充颜色。")]
        public FillColor GraphColor
        {
            get { return m_GraphColor; }
            set
            {
                if (m_GraphColor != value)
                {
                    // Unsubscribing from the old colour first stops it from raising events for
                    // this node after it has been replaced.
                    if (m_GraphColor != null)
                    {
                        m_GraphColor.Changed -= GraphColor_Changed;
                    }
                    m_GraphColor = value;
                    if (value != null)
                    {
                        value.Changed += GraphColor_Changed;
                    }
                    // Raised once for the swap; later in-place edits arrive through
                    // GraphColor_Changed.
                    OnPropertyValueChanged("GraphColor", value);
                }
            }
        }

        /// <summary>
        /// 填充色被就地修改：与换成另一个填充色相同，同步到图元并重绘
        /// </summary>
        private void GraphColor_Changed(object sender, EventArgs e)
        {
            // Passes the instance that is already set, so subscribers are notified even though the
            // reference has not changed.
            OnPropertyValueChanged("GraphColor", m_GraphColor);
        }

        /// <summary>
        /// 撤销与重做恢复的步骤重新接收填充色的修改
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The handler is attached once all fields have been restored, so a restored node again
            // reacts to in-place colour edits.
            if (m_GraphColor != null)
            {
                m_GraphColor.Changed += GraphColor_Changed;
            }
        }

        /// <summary>
        /// 标尺上的位置（标尺单位×100）。用户修改时引发事件，Layer 据此移动图元；
        /// 程序设置前先把 IsLocChanged 置为 false
        /// </summary>
        [Category("位置"), DisplayName("坐标"), Description("步骤在标尺上的位置。")]
        public Point DisplayLocation
        {
            get { return m_DisplayLocation; }
            set
            {
                // The flag is read before being reset to true, so a false flag suppresses exactly
                // one assignment. Example: IsLocChanged = false, then DisplayLocation = (200,300),
                // updates silently, and the next edit raises again. Assigning the current value
                // never raises, but it still resets the flag.
                bool raise = m_IsLocChanged && m_DisplayLocation != value;
                m_DisplayLocation = value;
                m_IsLocChanged = true;
                if (raise)
                {
                    OnPropertyValueChanged("DisplayLocation", value);
                }
            }
        }

        /// <summary>
        /// 为 false 时，下一次设置 DisplayLocation 不引发事件
        /// </summary>
        [Browsable(false)]
        public bool IsLocChanged { get { return m_IsLocChanged; } set { m_IsLocChanged = value; } }

        #endregion

        public override string ToString()
        {
            return m_Name;
        }
    }

    /// <summary>
    /// 实际步骤：有转移列表与控件设置
    /// </summary>
    [Serializable]
    public class RealNode : Node
    {
        private TreeViewManager.TreeViewData m_TransitionList;
        private bool m_IsAdjust = true;
        /// <summary>
        /// Built from a null table, so a new step already has a setting object.
        /// </summary>
        private CtrolProperty m_PropSetting = new CtrolProperty(null);

        public RealNode(ProcessDefinition parent, Guid id, string name, NodeType stepType)
            : base(parent, id, name, stepType)
        {
        }

        /// <summary>
        /// 下一步骤列表。IsAdjust 为 true 时设置引发 PropertyValueChanged("TransitionList")，
        /// Layer 据此画线或删线
        /// </summary>
        [Category("流转"), DisplayName("转移列表"), Description("该步骤的下一步骤。")]
        [Editor(typeof(TransitionListEditor), typeof(UITypeEditor))]
        public TreeViewManager.TreeViewData TransitionList
        {
            get { return m_TransitionList; }
            set
            {
                // The value is stored either way; only the notification depends on IsAdjust. There
                // is no equality check, so assigning the same list notifies again.
                m_TransitionList = value;
                if (m_IsAdjust)
                {
                    OnPropertyValueChanged("TransitionList", value);
                }
            }
        }

        /// <summary>
        /// 设置转移列表时是否通知 Layer 调整连线
        /// </summary>
        [Browsable(false)]
        public bool IsAdjust { get { return m_IsAdjust; } set { m_IsAdjust = value; } }

        /// <summary>
        /// 该步骤的控件设置
        /// </summary>
        [Browsable(false)]
        public CtrolProperty PropSetting { get { return m_PropSetting; } set { m_PropSetting = value; } }
    }

    /// <summary>
    /// 虚拟节点：分支与合并
    /// </summary>
    [Serializable]
    public class VirtualNode : Node
    {
        public VirtualNode(ProcessDefinition parent, Guid id, string name, NodeType stepType)
            : base(parent, id, name, stepType)
        {
        }
    }

    /// <summary>
    /// 子流程节点
    /// </summary>
    [Serializable]
    public class SubFlowNode : Node
    {
        public SubFlowNode(ProcessDefinition parent, Guid id, string name, NodeType stepType)
            : base(parent, id, name, stepType)
        {
        }
    }

    /// <summary>
    /// 按位置排序步骤：自上而下，再自左而右
    /// </summary>
    public class NodeComparer : IComparer<Node>
    {
        public int Compare(Node x, Node y)
        {
            // Y decides first and X breaks ties only when Y is equal. Example: (50,10) sorts
            // before (0,20), and (0,20) before (30,20).
            int c = x.DisplayLocation.Y.CompareTo(y.DisplayLocation.Y);
            return c != 0 ? c : x.DisplayLocation.X.CompareTo(y.DisplayLocation.X);
        }
    }

    #endregion
}

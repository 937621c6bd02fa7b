/*
 * Holds a workflow definition as three dictionaries keyed by Guid: shapes, steps and line
 * relations, where a step and its shape share one NodeID. Property edits coming from steps or
 * shapes go through ChangePropertyValue and GetPropertyValue. These copy them onto the counterpart
 * by reflection, or raise events so the drawing layer moves shapes or reroutes lines. Undo and
 * redo keep binary snapshots of all three dictionaries together; Push must be called before an
 * edit, and Popup installs fresh dictionary instances. Saving writes every object as an XML object
 * tagged by Kind, and loading reads every object first, then clears and rebuilds, handing unknown
 * kinds to LoadShape subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Layer;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 流程定义：图元、步骤与连接关系，撤销/重做，属性同步，检查，XML 读写
    /// </summary>
    public partial class ProcessDefinition
    {
        #region 委托与事件

        /// <summary>
        /// Signature for RedrawShape: it carries the NodeID to repaint and a draw mode, and
        /// ChangePropertyValue passes EmisNormal.
        /// </summary>
        public delegate void RedrawShapeEventHandler(object sender, Guid guid, EmisDrawMode eDrawMode);
        public delegate void LoadShapeEventHandler(object sender, Hashtable propTables);
        public delegate void TransitionListChangedEventHandler(object sender, Guid nodeId);
        public delegate void ChangeShapeLocationEventHandler(object sender, Guid guid, Point rulerPt);
        public delegate void WorkFlowSavingEventHandler(object sender, WorkFlowSavingEventArgs e);
        public delegate void WorkFlowOpenedEventHandler(object sender, WorkFlowSavingEventArgs e);
        public delegate void CreateNextFromVisioEventHandle(Guid beginNode);
        public delegate void CurPosHandle(int cur);

        /// <summary>
        /// 步骤属性改变后需重绘图元
        /// </summary>
        public event RedrawShapeEventHandler RedrawShape;
        /// <summary>
        /// 载入时每个图元一次，参数为图元的属性表
        /// </summary>
        public event LoadShapeEventHandler LoadShape;
        /// <summary>
        /// 用户修改了步骤的转移列表
        /// </summary>
        public event TransitionListChangedEventHandler TransitionListChanged;
        /// <summary>
        /// 用户修改了图元位置（标尺坐标）
        /// </summary>
        public event ChangeShapeLocationEventHandler ChangeShapeLocation;
        /// <summary>
        /// 保存之前
        /// </summary>
        public event WorkFlowSavingEventHandler WorkFlowSaving;
        /// <summary>
        /// 载入之后
        /// </summary>
        public event WorkFlowOpenedEventHandler WorkFlowOpened;
        /// <summary>
        /// 由 Visio 导入后按连线生成下一步骤
        /// </summary>
        public event CreateNextFromVisioEventHandle CreateNextFromVisio;
        /// <summary>
        /// 导入进度
        /// </summary>
        public event CurPosHandle onCurPosChange;

        /// <summary>
        /// 保存与载入事件的参数：画布设置
        /// </summary>
        public class WorkFlowSavingEventArgs : EventArgs
        {
            /// <summary>
            /// Null unless a WorkFlowSaving handler sets it or a Canvas object is read on load;
            /// BuildXml writes no canvas object when it is null.
            /// </summary>
            private Canvas m_DrawCanvas;

            public Canvas DrawCanvas { get { return m_DrawCanvas; } set { m_DrawCanvas = value; } }
        }

        #endregion

        #region 字段与构造

        /// <summary>
        /// 内置的流程配置
        /// </summary>
        internal static readonly WorkFlowConfig Config = new WorkFlowConfig();

        /// <summary>
        /// 以 Base64 二进制保存的属性
        /// </summary>
        private static readonly string[] BinaryKeys = { "GraphColor", "VerAlignment", "HerAlignment", "TextLocation", "TransitionList", "PropSetting" };

        private Guid m_ywID;
        private string m_Operator;
        private string m_ProgramUrl;
        private ComponentCollection m_YwComponents;
        private DataTable m_PropertySetting;
        /// <summary>
        /// Popup replaces all three dictionaries with new instances, so a reference taken earlier
        /// through GraphElement, GraphNode or GraphRelation no longer reflects the definition after
        /// an undo or redo.
        /// </summary>
        private Dictionary<Guid, BaseShape> m_GraphElement = new Dictionary<Guid, BaseShape>();
        private Dictionary<Guid, Node> m_GraphNode = new Dictionary<Guid, Node>();
        private Dictionary<Guid, Relation> m_GraphRelation = new Dictionary<Guid, Relation>();
        /// <summary>
        /// Each entry is one Snapshot of all three dictionaries; Push adds to undo and clears redo,
        /// and Popup moves the current state onto the opposite stack.
        /// </summary>
        private Stack<byte[]> m_UndoStack = new Stack<byte[]>();
        private Stack<byte[]> m_RedoStack = new Stack<byte[]>();

        /// <summary>
        /// Only identity and operator are stored; the dictionaries start empty and PropertySetting
        /// starts null until a flow is drawn or loaded.
        /// </summary>
        public ProcessDefinition(Guid ywID, string operatorName)
        {
            m_ywID = ywID;
            m_Operator = operatorName;
        }

        #endregion

        #region 属性

        public Guid ywID { get { return m_ywID; } set { m_ywID = value; } }

        public string Operator { get { return m_Operator; } set { m_Operator = value; } }

        /// <summary>
        /// 业务程序的地址
        /// </summary>
        public string ProgramUrl { get { return m_ProgramUrl; } set { m_ProgramUrl = value; } }

        /// <summary>
        /// 宿主的业务控件
        /// </summary>
        public ComponentCollection YwComponents { get { return m_YwComponents; } set { m_YwComponents = value; } }

        /// <summary>
        /// 图元（图形与连线），键为 NodeID
        /// </summary>
        public Dictionary<Guid, BaseShape> GraphElement { get { return m_GraphElement; } }

        /// <summary>
        /// 步骤，键为 NodeID（与图形相同；自由流程节点没有图形）
        /// </summary>
        public Dictionary<Guid, Node> GraphNode { get { return m_GraphNode; } }

        /// <summary>
        /// 连接关系，键为线的 NodeID
        /// </summary>
        public Dictionary<Guid, Relation> GraphRelation { get { return m_GraphRelation; } }

        /// <summary>
        /// 流程的控件设置表，可为 null
        /// </summary>
        public DataTable PropertySetting { get { return m_PropertySetting; } set { m_PropertySetting = value; } }

        /// <summary>
        /// Returns the static Config, so every ProcessDefinition instance shares the same
        /// configuration object.
        /// </summary>
        public WorkFlowConfig WfConfig { get { return Config; } }

        #endregion

        #region 撤销与重做

        /// <summary>
        /// 保存当前状态以便撤销，并清空重做栈
        /// </summary>
        public void Push()
        {
            // The state before the edit is saved; after a new edit the redo history no longer
            // follows from the current state, so it is discarded.
            m_UndoStack.Push(Snapshot());
            m_RedoStack.Clear();
        }

        /// <summary>
        /// 撤销（Undo）或重做（Redo）：恢复栈顶状态，当前状态进入另一个栈。
        /// 恢复的对象没有事件订阅，由调用者重新挂接（并设置 Node.Parent）
        /// </summary>
        public void Popup(StackType st)
        {
            // Undo reads from the undo stack and saves the current state for redo; Redo does the
            // reverse. Example: Push, edit, Undo restores the pre-edit state and leaves the edited
            // state on the redo stack.
            Stack<byte[]> from = st == StackType.Undo ? m_UndoStack : m_RedoStack;
            Stack<byte[]> to = st == StackType.Undo ? m_RedoStack : m_UndoStack;
            // 栈空时恢复当前状态的副本：调用者随后重新挂接事件，不会在原对象上重复挂接
            byte[] data = Snapshot();
            // With an empty source stack nothing is pushed, so both stacks stay as they were and
            // only the fresh copy is installed.
            if (from.Count > 0)
            {
                to.Push(data);
                data = from.Pop();
            }
            // The index order, elements then nodes then relations, must match the order Snapshot
            // writes; the previous dictionaries and their objects are dropped, not updated.
            object[] graph = (object[])Deserialize(data);
            m_GraphElement = (Dictionary<Guid, BaseShape>)graph[0];
            m_GraphNode = (Dictionary<Guid, Node>)graph[1];
            m_GraphRelation = (Dictionary<Guid, Relation>)graph[2];
        }

        public bool IsStackEmpty(StackType st)
        {
            // Popup on an empty stack still swaps in copies, so this is the check for whether an
            // undo or redo would change anything.
            return (st == StackType.Undo ? m_UndoStack : m_RedoStack).Count == 0;
        }

        /// <summary>
        /// All three dictionaries go into one object array so they are restored as a consistent
        /// set; everything reachable from them must be serializable, and non-serialized fields such
        /// as FillColor.Changed come back empty.
        /// </summary>
        private byte[] Snapshot()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, new object[] { m_GraphElement, m_GraphNode, m_GraphRelation });
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Snapshots pass no binder; values read from saved files go through FlowDataBinder via
        /// FromBase64.
        /// </summary>
        private static object Deserialize(byte[] data, FlowDataBinder binder = null)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return new BinaryFormatter { Binder = binder }.Deserialize(ms);
            }
        }

        /// <summary>
        /// 清空流程（含撤销记录与控件设置）
        /// </summary>
        public void Clear()
        {
            // Undo history is cleared too, since old snapshots would restore steps of a previous
            // flow; LoadFromXml calls this before rebuilding.
            m_GraphElement.Clear();
            m_GraphNode.Clear();
            m_GraphRelation.Clear();
            m_UndoStack.Clear();
            m_RedoStack.Clear();
            m_PropertySetting = null;
        }

        #endregion

        #region 属性同步

        /// <summary>
        /// 步骤或图元的属性被修改：位置交给 Layer 移动图元，转移列表交给 Layer 调整连线，
        /// 其余属性复制到同一 NodeID 的另一方并重绘
        /// </summary>
        public void ChangePropertyValue(object sender, Guid nodeId, string propertyName, object value)
        {
            // Two property names are not copied but forwarded as events: a location change goes
            // out in ruler coordinates, and a transition list change only names the node. With no
            // handler attached, those changes go nowhere.
            switch (propertyName)
            {
                case "DisplayLocation":
                    if (ChangeShapeLocation != null)
                    {
                        ChangeShapeLocation(this, nodeId, (Point)value);
                    }
                    break;
                case "TransitionList":
                    if (TransitionListChanged != null)
                    {
                        TransitionListChanged(this, nodeId);
                    }
                    break;
                default:
                    // The value is copied only if the counterpart exists and has a writable
                    // property of the same name; otherwise nothing is set but the shape is still
                    // redrawn.
                    object target = GetCounterpart(sender, nodeId);
                    PropertyInfo pi = target == null ? null : target.GetType().GetProperty(propertyName);
                    if (pi != null && pi.CanWrite)
                    {
                        pi.SetValue(target, value, null);
                    }
                    if (RedrawShape != null)
                    {
                        RedrawShape(this, nodeId, EmisDrawMode.EmisNormal);
                    }
                    break;
            }
        }

        /// <summary>
        /// 读取同一 NodeID 的另一方（步骤对应的图元，或图元对应的步骤）的属性值
        /// </summary>
        public object GetPropertyValue(object sender, Guid nodeId, string propertyName)
        {
            // Returns null both when there is no counterpart or no such property and when the
            // value itself is null.
            object target = GetCounterpart(sender, nodeId);
            PropertyInfo pi = target == null ? null : target.GetType().GetProperty(propertyName);
            return pi == null ? null : pi.GetValue(target, null);
        }

        private object GetCounterpart(object sender, Guid nodeId)
        {
            // Any sender that is not a Node is treated as a shape, so the lookup goes to the step
            // dictionary; the shared NodeID is the only link between the two.
            if (sender is Node)
            {
                BaseShape bs;
                return m_GraphElement.TryGetValue(nodeId, out bs) ? bs : null;
            }
            Node n;
            return m_GraphNode.TryGetValue(nodeId, out n) ? n : null;
        }

        #endregion

        #region 检查

        /// <summary>
        /// 检查流程（规则见 ErrCode），有错时抛出 ProcessDefinitionException，NodeID 为出错的步骤
        /// </summary>
        public void CheckWorkFlow()
        {
            // Start and end steps are found from shape styles, not from the step dictionary, so a
            // step without a shape never counts as a start or end.
            List<Guid> starts = new List<Guid>();
            List<Guid> ends = new List<Guid>();
            foreach (BaseShape bs in m_GraphElement.Values)
            {
                if (bs.Stepstyle == ShapeStyle.Start)
                {
                    starts.Add(bs.NodeID);
                }
                else if (bs.Stepstyle == ShapeStyle.End)
                {
                    ends.Add(bs.NodeID);
                }
            }
            // Checking stops at the first failure; the two whole-flow errors carry Guid.Empty
            // because no single step is at fault.
            if (starts.Count == 0)
            {
                throw new ProcessDefinitionException("流程没有开始步骤。", Guid.Empty);
            }
            if (ends.Count == 0)
            {
                throw new ProcessDefinitionException("流程没有结束步骤。", Guid.Empty);
            }

            // 各线两端连接的图形：[0] 起点，[1] 终点
            List<Guid[]> links = new List<Guid[]>();
            // Each line becomes a pair of shape ids; an unattached end is Guid.Empty, which no
            // start or end id matches.
            foreach (KeyValuePair<Guid, Relation> kv in m_GraphRelation)
            {
                links.Add(kv.Value.GetLineJoints(kv.Key));
            }
            foreach (Guid id in starts)
            {
                if (links.Exists(l => l[1] == id))
                {
                    throw new ProcessDefinitionException("开始步骤不能有入线。", id);
                }
                // A start needs at least one outgoing line whose far end is attached. Example: a
                // start whose only line ends unattached fails here although it has an outgoing
                // line.
                if (!links.Exists(l => l[0] == id && l[1] != Guid.Empty))
                {
                    throw new ProcessDefinitionException("开始步骤没有后继步骤。", id);
                }
            }
            foreach (Guid id in ends)
            {
                // These mirror the start rules: an end may have no outgoing line at all and needs
                // at least one incoming line whose near end is attached.
                if (links.Exists(l => l[0] == id))
                {
                    throw new ProcessDefinitionException("结束步骤不能有出线。", id);
                }
                if (!links.Exists(l => l[1] == id && l[0] != Guid.Empty))
                {
                    throw new ProcessDefinitionException("结束步骤没有前驱步骤。", id);
                }
            }
            foreach (Guid[] l in links)
            {
                Node n0, n1;
                // Only a line with branch or merge steps at both ends fails, and the error names
                // the target step; ends that are Guid.Empty or plain steps fail a lookup and pass.
                if (m_GraphNode.TryGetValue(l[0], out n0) && n0 is VirtualNode && m_GraphNode.TryGetValue(l[1], out n1) && n1 is VirtualNode)
                {
                    throw new ProcessDefinitionException("两个分支或合并步骤不能相邻。", l[1]);
                }
            }
        }

        #endregion

        #region XML 读写

        /// <summary>
        /// 保存到文件
        /// </summary>
        public void Save(string fileName)
        {
            // Goes through SaveToXml, so WorkFlowSaving is raised and the file includes any canvas
            // a handler supplies.
            File.WriteAllText(fileName, SaveToXml());
        }

        /// <summary>
        /// 从文件载入
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            // The text is expected in the format Save writes; LoadFromXml decides what happens on
            // other content.
            LoadFromXml(File.ReadAllText(fileName));
        }

        /// <summary>
        /// 流程内容的标识：内容相同则相同，内容改变则不同
        /// </summary>
        public int GetIdCode()
        {
            // Builds the XML without raising WorkFlowSaving and without a canvas, so canvas
            // settings do not affect the result.
            return BuildXml(null).GetHashCode();
        }

        /// <summary>
        /// 引发 WorkFlowSaving 后生成整个 XML 文档
        /// </summary>
        internal string SaveToXml()
        {
            // Handlers may fill e.DrawCanvas; with no handler the canvas stays null and is left
            // out of the document.
            WorkFlowSavingEventArgs e = new WorkFlowSavingEventArgs();
            if (WorkFlowSaving != null)
            {
                WorkFlowSaving(this, e);
            }
            return BuildXml(e.DrawCanvas);
        }

        /// <summary>
        /// 每个对象一个 Object 元素，其 Kind 为类名：先图元，再步骤、连接点、画布与控件设置表
        /// </summary>
        private string BuildXml(Canvas canvas)
        {
            XMLDefine xd = new XMLDefine();
            xd.CreateNewDoc();
            // Write order matters on load: shapes come first, so LoadShape handlers run before any
            // step or relation has been rebuilt.
            foreach (BaseShape bs in m_GraphElement.Values)
            {
                WriteObject(xd, bs, "NodeID");
                Line line = bs as Line;
                // Lines store their point list as Base64; other shapes store LeftD and TopD as
                // strings next to their properties.
                if (line != null)
                {
                    xd.AppendValue("EndPoints", (object)ToBase64(line.Points));
                }
                else
                {
                    xd.AppendValue("LeftD", (object)bs.LeftD.ToString());
                    xd.AppendValue("TopD", (object)bs.TopD.ToString());
                }
            }
            foreach (Node n in m_GraphNode.Values)
            {
                WriteObject(xd, n, "NodeID");
                xd.AppendValue("Name", (object)n.Name);
                xd.AppendValue("StepType", (object)((int)n.StepType).ToString());
            }
            foreach (Relation r in m_GraphRelation.Values)
            {
                // Each joint is written as a separate object carrying its LineID, so load rebuilds
                // each Relation by grouping joints on that id.
                foreach (Joint j in r)
                {
                    WriteObject(xd, j, "LineID");
                }
            }
            if (canvas != null)
            {
                WriteObject(xd, canvas, "Width");
            }
            if (m_PropertySetting != null)
            {
                // The table is written under Kind PropertySetting with its whole content in Data;
                // load reads back only Data.
                xd.AppendValue(m_PropertySetting, "TableName");
                xd.AppendValue("Kind", (object)"PropertySetting");
                xd.AppendValue("Data", (object)ToBase64(m_PropertySetting));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                xd.SaveDoc(ms);
                // Strips a leading byte order mark that the UTF-8 stream may carry, so the
                // returned string begins with the markup itself.
                return Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF');
            }
        }

        /// <summary>
        /// 写一个对象：Kind 与可读写的属性。BinaryKeys 中的属性写为 Base64 二进制，
        /// 枚举写为数值，其余用类型转换器写为字符串
        /// </summary>
        private static void WriteObject(XMLDefine xd, object obj, string openProperty)
        {
            // The open property is handed to XMLDefine first and skipped in the loop, so it is not
            // written twice.
            xd.AppendValue(obj, openProperty);
            xd.AppendValue("Kind", (object)obj.GetType().Name);
            foreach (PropertyInfo pi in obj.GetType().GetProperties())
            {
                // Only public properties with a public setter and no index parameters are written,
                // matching what SetProperties can assign back.
                if (pi.Name == openProperty || pi.GetSetMethod() == null || pi.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                TypeConverter tc = TypeDescriptor.GetConverter(pi.PropertyType);
                bool binary = Array.IndexOf(BinaryKeys, pi.Name) >= 0;
                // Properties outside BinaryKeys are skipped when their converter cannot parse a
                // string, since they could not be read back.
                if (!binary && !tc.CanConvertFrom(typeof(string)))
                {
                    continue;
                }
                object v = pi.GetValue(obj, null);
                // Null values are omitted, so on load the property keeps whatever the constructor
                // set.
                if (v == null)
                {
                    continue;
                }
                // Example: a property named in BinaryKeys becomes a Base64 BinaryFormatter blob,
                // an enum with value 2 becomes "2", and other types such as Point go through their
                // TypeConverter.
                string s = binary ? ToBase64(v) : pi.PropertyType.IsEnum ? Convert.ToInt32(v).ToString() : tc.ConvertToString(v);
                xd.AppendValue(pi.Name, (object)s);
            }
        }

        /// <summary>
        /// 先读出全部对象（读不出或不是流程对象时流程不变），再清空并载入：每个图元引发 LoadShape，
        /// 再重建步骤与连接关系，最后引发 WorkFlowOpened
        /// </summary>
        internal void LoadFromXml(string xml)
        {
            // Every object is read before Clear is called, so a missing Kind throws
            // FormatException and leaves the current flow unchanged.
            XMLDefine xd = new XMLDefine();
            xd.CreateNewDoc(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            List<Hashtable> items = new List<Hashtable>();
            while (xd.Next())
            {
                Hashtable ht = new Hashtable();
                string name = null, val = null;
                bool sub = false;
                // If a name repeats within one object, the last value read wins.
                while (xd.Read(ref name, ref val, ref sub))
                {
                    ht[name] = val;
                }
                if (!ht.ContainsKey("Kind"))
                {
                    throw new FormatException("文件不是流程定义：第 " + (items.Count + 1) + " 个对象没有 Kind。");
                }
                items.Add(ht);
            }

            // From here the flow is rebuilt from nothing, undo history included.
            Clear();
            WorkFlowSavingEventArgs e = new WorkFlowSavingEventArgs();
            foreach (Hashtable ht in items)
            {
                string kind = (string)ht["Kind"];
                // Kind is removed so that SetProperties and LoadShape handlers receive only
                // property values.
                ht.Remove("Kind");
                switch (kind)
                {
                    case "RealNode":
                    case "VirtualNode":
                    case "SubFlowNode":
                        LoadNode(kind, ht);
                        break;
                    case "Joint":
                        // Joints are grouped by LineID, and the first joint of a line creates its
                        // Relation; a missing field or text that is not a Guid or integer throws
                        // here.
                        Guid lineId = new Guid((string)ht["LineID"]);
                        Relation r;
                        if (!m_GraphRelation.TryGetValue(lineId, out r))
                        {
                            r = new Relation();
                            m_GraphRelation.Add(lineId, r);
                        }
                        r.Add(new Joint(lineId, int.Parse((string)ht["LinePort"]), int.Parse((string)ht["LinePoint"]),
                            new Guid((string)ht["ShapeID"]), int.Parse((string)ht["ShapePort"]), int.Parse((string)ht["ShapePoint"])));
                        break;
                    case "Canvas":
                        // Only the last Canvas object read is kept; it reaches WorkFlowOpened, and
                        // stays null when the file has none.
                        e.DrawCanvas = new Canvas();
                        SetProperties(e.DrawCanvas, ht);
                        break;
                    case "PropertySetting":
                        m_PropertySetting = (DataTable)FromBase64((string)ht["Data"]);
                        break;
                    default:
                        // Every other Kind is treated as a shape for the drawing layer to create;
                        // with no LoadShape subscriber those shapes are not loaded.
                        if (LoadShape != null)
                        {
                            LoadShape(this, ht);
                        }
                        break;
                }
            }
            if (WorkFlowOpened != null)
            {
                WorkFlowOpened(this, e);
            }
        }

        private void LoadNode(string kind, Hashtable ht)
        {
            // NodeID, Name and StepType feed the constructor; they stay in the table, so
            // SetProperties assigns them again where the node has writable properties of those
            // names.
            Guid id = new Guid((string)ht["NodeID"]);
            string name = (string)ht["Name"];
            NodeType type = (NodeType)int.Parse((string)ht["StepType"]);
            Node n;
            if (kind == "VirtualNode")
            {
                n = new VirtualNode(this, id, name, type);
            }
            else if (kind == "SubFlowNode")
            {
                n = new SubFlowNode(this, id, name, type);
            }
            else
            {
                n = new RealNode(this, id, name, type);
            }
            SetProperties(n, ht);
            // These subscriptions let the step mirror edits onto its shape; nodes restored by
            // Popup lack them until the caller reattaches.
            n.PropertyValueChanged += new Node.PropertyValueChangedEventHandler(ChangePropertyValue);
            n.GetPropertyValue += new Node.GetPropertyValueEventHandler(GetPropertyValue);
            // Add throws on a duplicate NodeID.
            m_GraphNode.Add(id, n);
        }

        /// <summary>
        /// 按属性表设置对象的可写属性（WriteObject 的逆过程）
        /// </summary>
        private static void SetProperties(object obj, Hashtable ht)
        {
            // Keys that match no public settable property of the target are skipped.
            foreach (DictionaryEntry de in ht)
            {
                PropertyInfo pi = obj.GetType().GetProperty((string)de.Key);
                if (pi == null || pi.GetSetMethod() == null)
                {
                    continue;
                }
                // Properties in BinaryKeys are decoded from Base64 whatever their type; all others
                // are parsed by their type's converter, which throws on text it cannot parse.
                object v = Array.IndexOf(BinaryKeys, pi.Name) >= 0 ? FromBase64((string)de.Value)
                    : TypeDescriptor.GetConverter(pi.PropertyType).ConvertFromString((string)de.Value);
                pi.SetValue(obj, v, null);
            }
        }

        /// <summary>
        /// Used for BinaryKeys properties, line point lists and the property table; the whole
        /// object graph must be serializable.
        /// </summary>
        private static string ToBase64(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private static object FromBase64(string s)
        {
            // Unlike snapshots, file data is deserialized through FlowDataBinder.
            return Deserialize(Convert.FromBase64String(s), new FlowDataBinder());
        }

        #endregion
    }
}

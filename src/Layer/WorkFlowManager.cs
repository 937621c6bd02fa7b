/*
 * Edits a workflow diagram held in a ProcessDefinition. GraphElement stores every shape and line
 * by id, GraphRelation stores each line's joints to shapes, and GraphNode stores a Node for each
 * shape under the same id. Create, paste, delete, move and align methods change these collections
 * together and keep InCount and OutCount in step with the joints. Moves run in two phases:
 * CreateTempLine or CreateTempShape builds cloned previews, then MoveSingleShape or MoveMultiShape
 * commits them. Edits are reported through events, and CreateShapeByCondition rebuilds link lines
 * from a node's transition list. ProcDef must be set before any editing call.
 */
using WorkFlowDefinition;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using WorkFlowTest;

namespace Layer
{
    /// <summary>
    /// Holds no diagram state apart from the definition reference and the point converter. Every
    /// collection it edits belongs to m_ProcDef, so setting ProcDef to another definition redirects
    /// all later calls to that diagram.
    /// </summary>
    public class WorkFlowManager
    {
        #region 变量定义
        /// <summary>
        /// 流程图定义
        /// </summary>
        WorkFlowDefinition.ProcessDefinition m_ProcDef;
        /// <summary>
        /// 进制转换
        /// </summary>
        PointToRulerHandler pointToRuler;
        #endregion

        #region 事件定义
        /// <summary>
        /// Maps a canvas point to the coordinates shown to the user. SetShapeLocation is the only
        /// caller, and when no converter was supplied, display locations are left untouched.
        /// </summary>
        public delegate Point PointToRulerHandler(Point p);//进制转换
        public delegate void RedrawShapeEventHandler(object sender, Guid guid,EmisDrawMode eDrawMode);//绘制图元事件
        public delegate void CreateNewShapeEventHandler(object sender, Guid guid);//创建新图元事件
        public delegate void CopySelShapeEventHandler(object sender, List<Guid> cpyShapes);//复制图元事件
        /// <summary>
        /// nodeArr lists the node ids whose outgoing transitions were affected by an edit. os tells
        /// the handler which kind of edit produced them: a shape move, a line move or a delete.
        /// </summary>
        public delegate void CreateNextStepsEventHandler(object sender, Guid[] nodeArr,OpSource os);
        /// <summary>
        /// 绘制图元事件
        /// </summary>
        public event RedrawShapeEventHandler RedrawShape;
        /// <summary>
        /// Each On method checks for subscribers before invoking, because a field-like event with
        /// no handlers attached is null.
        /// </summary>
        protected void OnRedrawShape(Guid guid,EmisDrawMode eDrawMode)
        {
            if (this.RedrawShape != null)
            {
                this.RedrawShape(this, guid, eDrawMode);
            }
        }
        /// <summary>
        /// 创建新图元事件
        /// </summary>
        public event CreateNewShapeEventHandler CreateNewShape;
        protected void OnCreateNewShape(Guid guid)
        {
            if (this.CreateNewShape != null)
            {
                this.CreateNewShape(this, guid);
            }
        }
        /// <summary>
        /// 复制图元事件
        /// </summary>
        public event CopySelShapeEventHandler CopySelShape;
        protected void OnCopySelShape(List<Guid> cpyShapes)
        {
            if (this.CopySelShape != null)
            {
                this.CopySelShape(this, cpyShapes);
            }
        }
        /// <summary>
        /// 创建下级节点
        /// </summary>
        public event CreateNextStepsEventHandler CreateNextSteps;
        protected void OnCreateNextSteps(Guid[] nodeArr, OpSource os)
        {
            if (this.CreateNextSteps != null)
            {
                this.CreateNextSteps(this, nodeArr,os);
            }
        }
        /// <summary>
        /// 工作流程发生改变事件
        /// </summary>
        public event WorkFlowChangedEventHandler WorkFlowChanged;
        /// <summary>
        /// Raised after shape creation, paste, delete and link-line removal. The move and alignment
        /// methods change geometry without raising it.
        /// </summary>
        protected void OnWorkFlowChanged(EventArgs e)
        {
            if (this.WorkFlowChanged != null)
            {
                this.WorkFlowChanged(this, e);
            }
        }
        #endregion
        /// <summary>
        /// With this constructor pointToRuler stays null, so SetShapeLocation returns at once and
        /// no DisplayLocation is ever computed.
        /// </summary>
        public WorkFlowManager()
        { }

        /// <summary>
        /// The converter is fixed for the manager's lifetime; nothing else in the class assigns it.
        /// </summary>
        public WorkFlowManager(PointToRulerHandler pointToRuler)
        {
            this.pointToRuler = pointToRuler;
        }
        #region 属性
        /// <summary>
        /// The property is write-only. A null value is ignored and leaves the previous definition
        /// in place, so this setter cannot detach the manager from a diagram.
        /// </summary>
        public ProcessDefinition ProcDef
        {
            set
            {
                if (value != null)
                {
                    m_ProcDef = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// 点转换
        /// </summary>
        /// <param name="pf"></param>
        /// <returns></returns>
        public Point PointFToPoint(PointF pf)
        {
            // The cast truncates toward zero, so (12.9, -3.7) becomes (12, -3). This method serves
            // as the Converter when a saved line carries float points.
            return new Point((int)pf.X, (int)pf.Y);
        }

        #region 显示流程图相关的方法——创建图元
        /// <summary>
        /// Creates a new element at (orginX, orginY) from a toolbox type and returns its id. The
        /// definition is snapshotted first so the creation can be undone. An nType of -1 means a
        /// line; non-negative values are NodeType codes that pick the shape kind and also become
        /// its DrawStyle.
        /// </summary>
        public Guid CreateShape(int nType,int orginX,int orginY)
        {
            // Values below -1 are rejected before Push, so no empty undo step is recorded.
            if (nType < -1)
            {
                return Guid.Empty;
            }
            // 保存当前状态
            m_ProcDef.Push();

            Guid guid = Guid.Empty;

            switch (nType)
            {
                // A new line spans DefShapeSize.LineSize from the drop point.
                // AdjustNewLineCoordinate then snaps its begin point onto a shape it was dropped
                // inside, if that shape still has output room.
                case -1:
                    guid = CreateLine(nType, orginX, orginY, DefShapeSize.LineSize);
                    //调整线条的坐标
                    AdjustNewLineCoordinate(guid);
                    break;
                // FreeSend yields a circular start shape and Completed a circular end shape; only
                // the split and join kinds also get prewired lines.
                case (int)NodeType.FreeSend:
                    guid = CreateStart(nType, orginX, orginY, DefShapeSize.StartSize);
                    break;
                // A SourceMailed node becomes a split shape and a TargetMailed node a join shape.
                // Each is followed by the helper that adds its three fan-out or fan-in lines and
                // their joints.
                case (int)NodeType.SourceMailed:
                    guid = CreateSplit(nType, orginX, orginY, DefShapeSize.SplitSize);
                    AppendSplitLine(guid);
                    break;
                case (int)NodeType.TargetMailed:
                    guid = CreateJoin(nType, orginX, orginY,DefShapeSize.JoinSize);
                    AppendJoinLine(guid);
                    break;
                case (int)NodeType.Completed:
                    guid = CreateEnd(nType, orginX, orginY, DefShapeSize.EndSize);
                    break;
                // Every other non-negative code becomes a rectangular state shape. Its text and
                // picture size come from the configuration row for that code.
                default:
                    guid = CreateState(nType, orginX, orginY, DefShapeSize.StateSize);
                    break;
            }

            // Both events fire only after the shape, any attached lines and their joints are in
            // place, so handlers see the finished structure.
            OnCreateNewShape(guid);
            OnWorkFlowChanged(EventArgs.Empty);
            return guid;
        }
        
        /// <summary>
        /// 重新加载流程定义
        /// </summary>
        /// <param name="PropTables"></param>
        /// <returns></returns>
        public Guid CreateShape(Hashtable PropTables)
        {
            // An empty table yields Guid.Empty and adds nothing.
            if (PropTables.Count == 0)
            {
                return Guid.Empty;
            }
            BaseShape graphElem = null;
            // NodeID, Stepstyle and DrawStyle are the only entries read before dispatch. Stepstyle
            // picks the loader, and DrawStyle becomes the shape's node type.
            Guid nodeID = new Guid(PropTables["NodeID"].ToString());
            int nStepstyle = Convert.ToInt32(PropTables["Stepstyle"]);
            int nDrawStyle = Convert.ToInt32(PropTables["DrawStyle"]);

            switch (nStepstyle)
            {
                // EndPoints holds a Base64 string of a BinaryFormatter stream, which is decoded
                // with FlowDataBinder set as the binder. Either a List<Point> or a List<PointF> is
                // accepted; any other payload leaves lp empty, so the line gets no segments.
                case (int)ShapeStyle.Line:
                    string pt = PropTables["EndPoints"].ToString();
                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(pt));
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new FlowDataBinder();
                    object points = bf.Deserialize(ms);
                    ms.Close();
                    List<Point> lp = new List<Point>();
                    // A float list is converted point by point through PointFToPoint, so each
                    // coordinate is truncated.
                    if (points is List<Point>)
                    {
                        lp = (List<Point>)points;
                    }
                    else if (points is List<PointF>)
                    {
                        List<PointF> lpf = (List<PointF>)points;
                        lp = lpf.ConvertAll<Point>(new Converter<PointF, Point>(PointFToPoint));
                    }
                    // LoadLine joins consecutive points, so four saved points give three segments.
                    graphElem = LoadLine(lp);
                    break;
                // Shapes are rebuilt at their saved LeftD and TopD but with the default size for
                // their kind. Any saved size entries take effect only if the property loop below
                // writes them.
                case (int)ShapeStyle.Start:
                    graphElem = LoadStart(nDrawStyle, Convert.ToInt32(PropTables["LeftD"]), Convert.ToInt32(PropTables["TopD"]), DefShapeSize.StartSize.Width, DefShapeSize.StartSize.Height);
                    break;
                case (int)ShapeStyle.State:
                    graphElem = LoadState(nDrawStyle, Convert.ToInt32(PropTables["LeftD"]), Convert.ToInt32(PropTables["TopD"]), DefShapeSize.StateSize.Width, DefShapeSize.StateSize.Height);
                    break;
                case (int)ShapeStyle.Split:
                    graphElem = LoadSplit(nDrawStyle, Convert.ToInt32(PropTables["LeftD"]), Convert.ToInt32(PropTables["TopD"]), DefShapeSize.SplitSize.Width, DefShapeSize.SplitSize.Height);
                    break;
                case (int)ShapeStyle.Join:
                    graphElem = LoadJoin(nDrawStyle, Convert.ToInt32(PropTables["LeftD"]), Convert.ToInt32(PropTables["TopD"]), DefShapeSize.JoinSize.Width, DefShapeSize.JoinSize.Height);
                    break;
                case (int)ShapeStyle.End:
                    graphElem = LoadEnd(nDrawStyle, Convert.ToInt32(PropTables["LeftD"]), Convert.ToInt32(PropTables["TopD"]), DefShapeSize.EndSize.Width, DefShapeSize.EndSize.Height);
                    break;
            }

            // A Stepstyle that matches none of the cases leaves graphElem null. Nothing is added,
            // but nodeID is still returned.
            if (graphElem != null)
            {
                // Every key is applied, including those already used above. Four keys carry
                // serialized objects and are decoded explicitly; all others go through reflection.
                foreach (string key in PropTables.Keys)
                {
                    // GraphColor can hold several color sets, so it is stored as a serialized
                    // FillColor. The cast to Shape means this key is expected only on shape
                    // tables.
                    if (key == "GraphColor")
                    {
                        //图元的背景包括很多套色
                        string pt = PropTables["GraphColor"].ToString();
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(pt));
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Binder = new FlowDataBinder();
                        ((Shape)graphElem).GraphColor = (FillColor)bf.Deserialize(ms);
                        ms.Close();
                    }
                    else if (key == "VerAlignment")
                    {
                        // The two alignment keys hold serialized StringAlignment values and are
                        // likewise applied through a cast to Shape.
                        string pt = PropTables["VerAlignment"].ToString();
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(pt));
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Binder = new FlowDataBinder();
                        ((Shape)graphElem).VerAlignment = (StringAlignment)bf.Deserialize(ms);
                        ms.Close();
                    }
                    else if (key == "HerAlignment")
                    {
                        string pt = PropTables["HerAlignment"].ToString();
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(pt));
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Binder = new FlowDataBinder();
                        ((Shape)graphElem).HerAlignment = (StringAlignment)bf.Deserialize(ms);
                        ms.Close();
                    }
                    else if (key == "TextLocation")
                    {
                        // TextLocation is a line-only key. The as-cast to Line yields null for a
                        // shape, so shape tables are expected not to contain it.
                        string pt = PropTables["TextLocation"].ToString();
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(pt));
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Binder = new FlowDataBinder();
                        (graphElem as Line).TextLocation = (Point)bf.Deserialize(ms);
                        ms.Close();
                    }
                    else
                    {
                        // Any other key is matched to a public property of the same name on the
                        // element's runtime type. Keys with no such property, or with a read-only
                        // one, are skipped silently.
                        System.Reflection.PropertyInfo propInfo = graphElem.GetType().GetProperty(key);
                        if (propInfo != null)
                        {
                            if (propInfo.CanWrite)
                            {
                                // The property type's TypeConverter parses the stored string, such
                                // as "True" for a bool or a Guid string for NodeID. This is how
                                // the element's own NodeID comes from the same entry that is
                                // returned.
                                TypeConverter tp = TypeDescriptor.GetConverter(propInfo.PropertyType);
                                propInfo.SetValue(graphElem, tp.ConvertFrom(PropTables[key].ToString()), null);
                            }
                        }
                    }
                }
                // The element is registered only after all its properties are set, so AddShape
                // keys it by the loaded NodeID. Dictionary.Add throws if that id is already
                // present.
                AddShape(graphElem);
            }
            return nodeID;
        }

        /// <summary>
        /// 粘贴图元
        /// </summary>
        /// <param name="PasteShapeTable"></param>
        /// <param name="isDelBase"></param>
        public void PasteShape(Dictionary<Guid,BaseShape> PasteShapeTable,bool isDelBase)
        {
            // 保存当前状态
            m_ProcDef.Push();

            // When the items are being moved (isDelBase), the originals still in the diagram are
            // removed through DeleteFlowChart. That call detaches their joints, corrects
            // neighbouring degrees and reports affected nodes. FindAll keeps only ids still
            // present, because DeleteFlowChart indexes GraphElement directly.
            if (isDelBase)
            {
                //按删除处理原图元：去掉它们的关联关系并调整相连图元的出入度
                DeleteFlowChart(new List<Guid>(PasteShapeTable.Keys).FindAll(m_ProcDef.GraphElement.ContainsKey), true);
                // For ids DeleteFlowChart already handled, these ContainsKey checks are false. The
                // loop still removes any leftover element or node entry keyed by a pasted id.
                foreach (Guid guid in PasteShapeTable.Keys)
                {
                    if (m_ProcDef.GraphElement.ContainsKey(guid))
                    {
                        m_ProcDef.GraphElement.Remove(guid);
                    }
                    if (m_ProcDef.GraphNode.ContainsKey(guid))
                    {
                        m_ProcDef.GraphNode.Remove(guid);
                    }
                }
            }

            // Holds the ids of the pasted copies, in the order the input dictionary enumerates
            // them.
            List<Guid> cpyShapes = new List<Guid>();
            foreach (Guid guid in PasteShapeTable.Keys)
            {
                BaseShape bs = PasteShapeTable[guid];
                // Each copy gets a fresh id and the next free name, so it never collides with the
                // item it was copied from. Each name is generated after the previous copy was
                // added: pasting two states while state1 and state2 exist yields state3 and then
                // state4.
                bs.NodeID = Guid.NewGuid();//重新生成节点GUID
                bs.Name = GenerateNodeName(bs.Stepstyle);//重新生成节点名称
                // No joints are copied with the items, so degrees restart at zero and every pasted
                // element arrives unconnected.
                bs.InCount = 0;//输入度清零
                bs.OutCount = 0;//输出度清零
                AddShape(bs);//把新图元加入图的容器
                // Only Shape copies get a GraphNode entry; lines stay purely graphical.
                if (bs is Shape)
                {
                    CreateNode(bs);//图元可以构成节点
                }
                // Runs after CreateNode so that the freshly created Node also receives the
                // converted display location.
                SetShapeLocation(bs);//重新设置图元的数字标示
                cpyShapes.Add(bs.NodeID);//放入复制节点列表中
            }

            OnWorkFlowChanged(EventArgs.Empty);

            // WorkFlowChanged fires before CopySelShape, so handlers of the copy event see a
            // diagram already reported as changed.
            OnCopySelShape(cpyShapes);//复制图元节点
        }
        #region 移动图元相关的方法
        /// <summary>
        /// 创建临时图元
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="lineCL"></param>
        /// <param name="pfSrc"></param>
        /// <param name="pfDst"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public Dictionary<Guid, BaseShape> CreateTempLine(Guid guid, CursorLocation lineCL, Point pfSrc, Point pfDst, Keys key)
        {
            // Builds a drag preview for one line without touching the stored element. The line is
            // cloned, and the clone is offset from pfSrc to pfDst. The result holds at most one
            // entry, keyed by the original id.
            Dictionary<Guid, BaseShape> adShapeTable = new Dictionary<Guid, BaseShape>();
            //1.创建一条临时线段用于展示
            BaseShape tempShape = null;
            // The indexer requires guid to be present. An element that is not a Line gives an
            // empty result.
            Line line = m_ProcDef.GraphElement[guid] as Line;
            if (line != null)
            {
                // The cursor location picks the offset mode. Dragging the body of a line joined to
                // shapes keeps one end's points fixed: the begin with Shift, the end otherwise. A
                // line with no joints moves rigidly.
                switch (lineCL)//判断光标位置,选择移动方式
                {
                    case CursorLocation.LinePoint:
                        tempShape = line.Clone();
                        if (m_ProcDef.GraphRelation.ContainsKey(guid))
                        {
                            if (key == Keys.Shift)
                            {
                                tempShape.Offset(pfSrc, pfDst, OffsetMode.LineFixBeginPointsLength);
                            }
                            else
                            {
                                tempShape.Offset(pfSrc, pfDst, OffsetMode.LineFixEndPointsLength);
                            }
                        }
                        else
                        {
                            tempShape.Offset(pfSrc, pfDst, OffsetMode.Normal);
                        }
                        adShapeTable.Add(guid, tempShape);
                        break;
                    // Grabbing either endpoint chooses between the same two modes:
                    // LineFixBeginPoint with Shift and LineFixEndPoint without. The begin and end
                    // cases behave identically.
                    case CursorLocation.BeginPoint:
                        tempShape = line.Clone();
                        if (key == Keys.Shift)
                        {
                            tempShape.Offset(pfSrc, pfDst, OffsetMode.LineFixBeginPoint);
                        }
                        else
                        {
                            tempShape.Offset(pfSrc, pfDst, OffsetMode.LineFixEndPoint);
                        }
                        adShapeTable.Add(guid, tempShape);
                        break;
                    case CursorLocation.EndPoint:
                        tempShape = line.Clone();
                        if (key == Keys.Shift)
                        {
                            tempShape.Offset(pfSrc, pfDst, OffsetMode.LineFixBeginPoint);
                        }
                        else
                        {
                            tempShape.Offset(pfSrc, pfDst, OffsetMode.LineFixEndPoint);
                        }
                        adShapeTable.Add(guid, tempShape);
                        break;
                    // Any other cursor location produces no preview. C# allows default to appear
                    // ahead of another case label, so PointLocation is still matched.
                    default:
                        //do nothing
                        break;
                    // PointLocation offsets with LineFixLength, whatever the key state.
                    case CursorLocation.PointLocation:
                        tempShape = line.Clone();
                        tempShape.Offset(pfSrc, pfDst, OffsetMode.LineFixLength);
                        adShapeTable.Add(guid, tempShape);
                        break;
                }
            }
            return adShapeTable;
        }
        
        /// <summary>
        /// 创建临时图元
        /// </summary>
        /// <param name="listBaseShape"></param>
        /// <param name="pfSrc"></param>
        /// <param name="pfDst"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public Dictionary<Guid, BaseShape> CreateTempShape(List<Guid> listBaseShape, Point pfSrc, Point pfDst, Keys key)
        {
            // Builds previews for a group move without modifying GraphElement. Each Shape in the
            // list is cloned and translated, and every line joined to it is cloned and either
            // translated whole or stretched at the joined end. Plain lines from the list are
            // translated afterwards unless a shape already produced their preview.
            Dictionary<Guid, BaseShape> adShapeTable = new Dictionary<Guid, BaseShape>();
            BaseShape tempShape = null;
            List<Guid> lineList = new List<Guid>();
            foreach (Guid guid in listBaseShape)
            {
                // Each id must exist in GraphElement, or the indexer throws.
                if (m_ProcDef.GraphElement[guid] is Shape)
                {
                    //允许用户选择多个图元来执行这个移动动作
                    //这个动作的实质是，保存节点，然后复制新的节点，然后把新节点加入到容器中，移动范围仅限于节点
                    int offsetX = pfDst.X - pfSrc.X;//计算移动的X偏移
                    // This is the drag delta. For example, pfSrc (100,50) to pfDst (130,40) gives
                    // offsetX 30 and offsetY -10.
                    int offsetY = pfDst.Y - pfSrc.Y;//计算移动的y偏移

                    // 对图元本身进行偏移
                    tempShape = m_ProcDef.GraphElement[guid].Clone();
                    tempShape.Offset(pfSrc, pfDst, OffsetMode.Normal);
                    adShapeTable.Add(guid, tempShape);

                    // Maps each line joined to this shape to the coordinate of the line end that
                    // touches it. That is BeginPoint when the shape is the line's source and
                    // EndPoint when it is the target.
                    Hashtable htLineP = new Hashtable();
                    foreach (Guid lineGuid in m_ProcDef.GraphRelation.Keys)
                    {
                        // GetLineJoints gives the shape at the line's begin in slot 0 and the
                        // shape at its end in slot 1, as the pairing with BeginPoint and EndPoint
                        // here shows. Elsewhere, Guid.Empty in a slot is treated as an unjoined
                        // end.
                        Guid[] tempLine = m_ProcDef.GraphRelation[lineGuid].GetLineJoints(lineGuid);
                        Line baseF = m_ProcDef.GraphElement[lineGuid] as Line;
                        if (tempLine[0] == guid)
                        {
                            htLineP.Add(lineGuid, baseF.BeginPoint);
                        }
                        if (tempLine[1] == guid)
                        {
                            htLineP.Add(lineGuid, baseF.EndPoint);
                        }
                    }

                    foreach (Guid lineGuid in htLineP.Keys)
                    {
                        // 计算连线与图元的连接点的新位置
                        Point sp = (Point)htLineP[lineGuid];
                        // ep is where the joined end lands after the shape moves: sp plus the drag
                        // delta.
                        Point ep = Point.Add(sp, new Size(offsetX, offsetY));

                        // 对连线进行偏移
                        BaseShape lbs = (Line)m_ProcDef.GraphElement[lineGuid].Clone();
                        // A line already in the table was reached earlier from the shape at its
                        // other end, so both its ends move. The partial preview is discarded and
                        // the line is translated whole. For example, with shapes A and B both
                        // selected and a line from A to B, A stretches the line and B then
                        // replaces it with a full translation.
                        if (adShapeTable.ContainsKey(lineGuid))
                        {
                            adShapeTable.Remove(lineGuid);
                            lbs.Offset(pfSrc, pfDst, OffsetMode.Normal);
                        }
                        else if (m_ProcDef.GraphRelation[lineGuid].Count == 1)
                        {
                            // A line with a single joint is attached only to this shape, so it
                            // simply follows the shape.
                            lbs.Offset(pfSrc, pfDst, OffsetMode.Normal);
                        }
                        else if (key == Keys.Shift)
                        {
                            // A line tied to two shapes, only one of which moves, is stretched
                            // from sp to ep. Shift selects LineFixBeginPoint; otherwise
                            // LineFixEndPoint is used.
                            lbs.Offset(sp, ep, OffsetMode.LineFixBeginPoint);
                        }
                        else
                        {
                            lbs.Offset(sp, ep, OffsetMode.LineFixEndPoint);
                        }
                        adShapeTable.Add(lineGuid, lbs);
                    }
                }
                else
                {
                    lineList.Add(guid);
                }
            }

            // Lines picked directly are handled only after all shapes. A line already previewed
            // through a joined shape therefore keeps that shape-driven preview.
            foreach (Guid guid in lineList)
            {
                if (!adShapeTable.ContainsKey(guid))
                {
                    tempShape = m_ProcDef.GraphElement[guid].Clone();
                    tempShape.Offset(pfSrc, pfDst, OffsetMode.Normal);
                    adShapeTable.Add(guid, tempShape);
                }
            }
            return adShapeTable;
        }
        #endregion
        /// <summary>
        /// 调整线的坐标
        /// </summary>
        /// <param name="lbs"></param>
        /// <param name="guid"></param>
        /// <param name="CL"></param>
        /// <param name="isCreateCondition"></param>
        /// <param name="key"></param>
        public void AdjustLineCoordinate(Line lbs, Guid guid, CursorLocation CL, bool isCreateCondition, Keys key)
        {
            // Reconciles a dragged line preview with the shapes under its ends and saves the
            // resulting joints. lbs is the clone from CreateTempLine. Its joints are edited in a
            // working Relation, which starts empty when the line has none, and are written back at
            // the end. A null preview leaves everything unchanged.
            if (lbs == null)
            {
                return;
            }

            // Shift gives LineFixBeginPoint and no modifier gives LineFixEndPoint. The body-drag
            // case overrides this with Normal.
            OffsetMode om = OffsetMode.Normal;
            if (key == Keys.Shift)
            {
                om = OffsetMode.LineFixBeginPoint;
            }
            else
            {
                om = OffsetMode.LineFixEndPoint;
            }

            //判断是否存在关联的线
            Relation relation = new Relation();
            if (m_ProcDef.GraphRelation.ContainsKey(guid))
            {
                relation = m_ProcDef.GraphRelation[guid];
            }

            // The begin-point attempt reports through result whether it snapped, and that decides
            // whether the end point is tried.
            bool result = false;
            //光标可能的位置有：连线的开始端点、连线的线身、连线的结束端点
            switch (CL)
            {
                // On a body drag, only ends that are not already joined may snap. The begin is
                // tried first; if it snapped, the end is not tried in this call. For example, a
                // free line dropped with its begin on shape A and its end on shape B is joined
                // only to A.
                case CursorLocation.LinePoint:
                    //线体的移动方式：
                    //从自由移动到固定移动（或者从固定移动到自由移动）
                    //从自由到自由移动
                    //从固定到固定移动
                    om = OffsetMode.Normal;
                    result = false;
                    //判断起点是否为固定点
                    if (!relation.Contains(guid, ConnectPoint.BeginPoint))
                    {
                        result = AdjustLineFreeBeginPoint(lbs, guid, ref relation,
                            isCreateCondition, om);
                    }
                    //要求起点要么是自由移动，要么是固定移动
                    //如果起点是自由移动，那么要求结束点也是自由移动
                    if (!result && !relation.Contains(guid, ConnectPoint.EndPoint))
                    {
                        AdjustLineFreeEndPoint(lbs, guid, ref relation,isCreateCondition, om);
                    }
                    break;
                // Grabbing an end that is already joined re-evaluates that joint: the end may
                // re-snap, move to another shape or detach. Grabbing a free end tries to snap it.
                case CursorLocation.BeginPoint:
                    //判断起点是否为固定点
                    if (relation.Contains(guid, ConnectPoint.BeginPoint))
                    {
                        AdjustLineFixBeginPoint(lbs, guid, ref relation,isCreateCondition, om);
                    }
                    else
                    {
                        AdjustLineFreeBeginPoint(lbs, guid, ref relation,isCreateCondition, om);
                    }
                    break;
                case CursorLocation.EndPoint:
                    if (relation.Contains(guid, ConnectPoint.EndPoint))
                    {
                        AdjustLineFixEndPoint(lbs, guid, ref relation,isCreateCondition, om);
                    }
                    else
                    {
                        AdjustLineFreeEndPoint(lbs, guid, ref relation,isCreateCondition, om);
                    }
                    break;
            }
            //调整完点的坐标之后，想办法把连接关系保存起来
            if (m_ProcDef.GraphRelation.ContainsKey(guid))
            {
                // The write-back keeps GraphRelation free of empty relations for this line. A
                // non-empty result replaces or adds the entry, and an empty one removes any
                // existing entry.
                if (relation.Count > 0)
                {
                    m_ProcDef.GraphRelation[guid] = relation;
                }
                else
                {
                    m_ProcDef.GraphRelation.Remove(guid);//如果该条线段不存在连接关系，那么就删除这条线段的连接关系
                }
            }
            else
            {
                if (relation.Count > 0)
                {
                    m_ProcDef.GraphRelation.Add(guid, relation);
                }
            }
        }
        /// <summary>
        /// 调整图形的坐标
        /// </summary>
        /// <param name="adShapeTable"></param>
        public void AdjustShapeCoordinate(ref Dictionary<Guid,BaseShape> adShapeTable, Guid guid,Point pfSrc , Point pfDst, bool isCreateCondition,Keys key)
        {
            // After a single shape is dragged, tries to join it to one free line end that now lies
            // inside its bounds. The move is widened so the shape's nearest connect point lands on
            // that line end, and the previews are rebuilt from the originals. The joint is then
            // written to GraphRelation. adShapeTable is passed by ref because it is replaced by
            // the rebuilt dictionary.
            Shape bs = adShapeTable[guid] as Shape;
            if (bs == null)
            {
                return;
            }
            
            Point dstPoint = Point.Empty;
            Point offsetP = Point.Empty;
            Line barr = null;
            //begpoint  = 0,  endpoint = 1
            int pointmod = -1;
            int dstPort = -1;
            // IsAdjust with mode 0 asks whether the shape can take another incoming line, and mode
            // 1 whether it can take another outgoing one. When neither side has room, no snapping
            // is attempted.
            bool isBeg = IsAdjust(bs, 0);
            bool isEnd = IsAdjust(bs, 1);
            if (!isBeg && !isEnd)
            {
                return;
            }
            // Reused for each candidate line. Both slots stay Guid.Empty when the line has no
            // joints.
            Guid[] EndPoints = new Guid [] 
            { 
                Guid.Empty , Guid.Empty 
            };
            // Scans every line that is not part of the moving set and stops at the first usable
            // match in GraphElement order. At most one new joint is made per call.
            foreach (Guid lineGuid in m_ProcDef.GraphElement.Keys)
            {
                Line line = m_ProcDef.GraphElement[lineGuid] as Line;
                // Lines already in adShapeTable move along with the shape and are never snap
                // candidates.
                if (line != null && !adShapeTable.ContainsKey(lineGuid))
                {
                    //获取图元的端点，为了判断端点标签等级
                    if (m_ProcDef.GraphRelation.ContainsKey(lineGuid))
                    {
                        EndPoints = m_ProcDef.GraphRelation[lineGuid].GetLineJoints(lineGuid);
                    }
                    else
                    {
                        EndPoints = new Guid[] { Guid.Empty, Guid.Empty };
                    }
                    //如果bs这个图元包含图元line的起始点
                    if (bs.ShapeRectBounds.Contains(line.BeginPoint))
                    {
                        //检验图元是否为已被固定至其他图元的输入端
                        if (isEnd && line.InCount == 0 && CheckResponseRestriction(guid, EndPoints[1]))
                        {
                            //求出端口索引
                            pointmod = bs.NearConnectPoint(line.BeginPoint);
                            // The line's begin lies inside the shape, so the shape becomes its
                            // source. That requires outgoing room (isEnd), a begin end that is not
                            // yet joined (InCount 0), and no response restriction between this
                            // shape and the line's current target. dstPort 0 records this case.
                            dstPoint = bs.ConnectPoints[pointmod];
                            offsetP = line.BeginPoint;
                            dstPort = 0;
                            barr = line;
                            break;
                        }
                    }
                    else if (bs.ShapeRectBounds.Contains(line.EndPoint))
                    {
                        //检验图元是否为已被固定至其他图元的输出端
                        if (isBeg && line.OutCount == 0 && CheckResponseRestriction(EndPoints[0], guid))
                        {
                            //求出索引与端口索引
                            pointmod = bs.NearConnectPoint(line.EndPoint);
                            // Mirror case: the line's end lies inside the shape, so the shape
                            // becomes its target. That needs incoming room, an unjoined end, and
                            // no restriction from the line's source. A line whose begin is inside
                            // the shape but fails the begin test is not checked at its end.
                            dstPoint = bs.ConnectPoints[pointmod];
                            offsetP = line.EndPoint;
                            barr = line;
                            dstPort = 1;
                            break;
                        }
                    }
                }
            }
            //当图元的起始点和结束点均不满足连接条件的时刻
            if (dstPort == -1)
            {
                // No candidate line was found, so the previews stay as CreateTempShape produced
                // them.
                return;
            }
            //因为移动是以父节点为本体，所以子节点的偏移等于父节点偏移
            int ox = offsetP.X - dstPoint.X;
            // The extra offset is the line end minus the connect point. For example, with the line
            // end at (205,310) and the preview's nearest connect point at (200,300), ox is 5 and
            // oy is 10, and pfDst (130,40) becomes (135,50).
            int oy = offsetP.Y - dstPoint.Y;
            pfDst = Point.Add(pfDst, new Size(ox, oy));

            // The keys are copied first because adShapeTable is about to be replaced.
            // CreateTempShape rebuilds every preview, including joined lines, from the unmodified
            // originals using the widened delta.
            Guid[] keys = new Guid[adShapeTable.Count];
            //拷贝容器图元列表
            adShapeTable.Keys.CopyTo(keys, 0);
            List<Guid> listBaseShape = new List<Guid>(keys);
            //调用移动多个图元的方法
            adShapeTable = CreateTempShape(listBaseShape,pfSrc, pfDst, key);

            // The new joint ties the line's begin (line port 0) to the shape's port 1 at connect
            // point pointmod. The line's InCount is written on the stored line, while the shape's
            // OutCount goes on the preview, which replaces the original when the move is
            // committed.
            if (dstPort == 0)
            {
                BaseShape clDst = adShapeTable[guid];
                if (clDst == null)
                {
                    return;
                }
                barr.InCount = 1;
                clDst.OutCount += 1;
                SetGraphRelation(barr.NodeID, 0, 0, guid, 1, pointmod);

                // Handlers are asked to rebuild this shape's next steps only when the line already
                // reaches a target node.
                if (isCreateCondition && EndPoints[1] != Guid.Empty)
                {
                    Guid[] arr = new Guid[1] { guid };
                    OnCreateNextSteps(arr,OpSource.MoveShape);
                }
            }
            else if (dstPort == 1)
            {
                // Mirror for a target: the line's end (port 1) is joined to the shape's port 0.
                // The stored line's OutCount and the preview's InCount are updated.
                BaseShape cl = adShapeTable[guid];
                if (cl == null)
                {
                    return;
                }
                barr.OutCount = 1;
                cl.InCount += 1;
                SetGraphRelation(barr.NodeID, 1, 1, guid, 0, pointmod);

                // Here the affected node is the line's existing source, whose next steps now
                // include this shape.
                if (isCreateCondition && EndPoints[0] != Guid.Empty)
                {
                    Guid[] arr = new Guid[1] { EndPoints[0] };
                    OnCreateNextSteps(arr,OpSource.MoveShape);
                }
            }
        }

        /// <summary>
        /// 删除图元
        /// </summary>
        /// <param name="DelChartList"></param>
        /// <param name="isDelCondition"></param>
        public void DeleteFlowChart(List<Guid> DelChartList, bool isDelCondition)
        {
            // 获取关联节点
            Guid[] nodeArr = GetAdjustNodesByDelete(DelChartList);
            //没有指向外部的关联关系
            List<Guid> delRelationList = new List<Guid>();
            // delList refers to the caller's list itself, not a copy. It is only read here, and
            // all four phases below share it.
            List<Guid> delList = DelChartList;
            //1.找出所有待删除的关联关系行列和图元行列
            foreach (Guid guid in delList)
            {
                // Every id in the list must exist in GraphElement. For a deleted line, each joint
                // to a surviving shape lowers that shape's InCount (shape port 0) or OutCount
                // (port 1). The line's relation is then queued for removal.
                if (m_ProcDef.GraphElement[guid] is Line)//如果删除的图元为线条
                {
                    if (m_ProcDef.GraphRelation.ContainsKey(guid))
                    {
                        foreach (Joint joint in m_ProcDef.GraphRelation[guid])
                        {
                            if (!delList.Contains(joint.ShapeID))
                            {
                                if (joint.ShapePort == 0) //端点为图元输入端时，输入度减1
                                {
                                    m_ProcDef.GraphElement[joint.ShapeID].InCount -= 1;
                                }
                                else //端点为图元输出端时，输出度减1
                                {
                                    m_ProcDef.GraphElement[joint.ShapeID].OutCount -= 1;
                                }
                            }
                        }
                        if (!delRelationList.Contains(guid))
                        {
                            delRelationList.Add(guid);
                        }
                    }
                }
                else    //如果删除的图元不是线条
                {
                    // For a deleted shape, every surviving line joined to it loses that joint. A
                    // joint at the line's begin clears the line's InCount, and a joint at its end
                    // clears its OutCount. The line itself stays in the diagram as a free or
                    // half-joined line.
                    foreach (Guid lineGuid in m_ProcDef.GraphRelation.Keys)//遍历关联关系行列，查找图元是否存在关联关系
                    {
                        if (!delList.Contains(lineGuid))
                        {
                            if (m_ProcDef.GraphElement.ContainsKey(lineGuid))
                            {
                                Joint joint = m_ProcDef.GraphRelation[lineGuid].Find(lineGuid, guid);
                                if (joint != default(Joint))
                                {
                                    if (joint.LinePort == ConnectPoint.BeginPoint)
                                    {
                                        m_ProcDef.GraphElement[lineGuid].InCount = 0;
                                    }
                                    else
                                    {
                                        m_ProcDef.GraphElement[lineGuid].OutCount = 0;
                                    }
                                    m_ProcDef.GraphRelation[lineGuid].Remove(joint);
                                }

                                // A surviving line left with no joints has its relation queued
                                // too, so GraphRelation keeps no empty entries.
                                if (m_ProcDef.GraphRelation[lineGuid].Count == 0 && !delRelationList.Contains(lineGuid))
                                {
                                    delRelationList.Add(lineGuid);
                                }
                            }
                        }
                    }
                }
            }
            //2.删除第1步找到的关联关系行列
            foreach (Guid guid in delRelationList)
            {
                // Removal waits until the scan ends, because removing from GraphRelation while
                // enumerating its Keys would throw InvalidOperationException.
                m_ProcDef.GraphRelation.Remove(guid);
            }
            //3.删除第1步找到的图元行列
            foreach (Guid guid in delList)
            {
                // Elements go next. The ContainsKey check tolerates an id listed twice.
                if (m_ProcDef.GraphElement.ContainsKey(guid))
                {
                    m_ProcDef.GraphElement.Remove(guid);
                }
            }
            //4.删除图元关联的节点
            foreach (Guid guid in delList)
            {
                // Only shapes have entries here, each keyed by the same id as its element.
                if (m_ProcDef.GraphNode.ContainsKey(guid))
                {
                    m_ProcDef.GraphNode.Remove(guid);
                }
            }
            // 删除相关联的节点的分支条件
            if (isDelCondition)
            {
                // nodeArr was computed before any joint was removed, because
                // GetAdjustNodesByDelete reads the relations this method tears down.
                OnCreateNextSteps(nodeArr, OpSource.DelShape);
            }
            
            // Raised on every call, including one with an empty list.
            OnWorkFlowChanged(EventArgs.Empty);
        }

        /// <summary>
        /// 获取需要调整的节点
        /// </summary>
        /// <param name="delShapeList"></param>
        /// <returns></returns>
        public Guid[] GetAdjustNodesByDelete(List<Guid> delShapeList)
        {
            // Finds source nodes whose outgoing steps a deletion will change. It collects deleted
            // lines that have joints, plus lines whose end touches a deleted shape. It then
            // returns the begin-end shape of each collected line that is joined at both ends. For
            // example, with A joined to B by a line, deleting B returns A, while deleting only A
            // returns nothing. A source feeding two collected lines appears twice.
            if (delShapeList.Count == 0)
            {
                return new Guid[0];
            }
            //1.找出所有关联的线的guid序列
            List<Guid> relationedGuid = new List<Guid>();
            foreach (Guid guid in delShapeList)
            {
                // Each listed id must exist in GraphElement.
                Line baseLine = m_ProcDef.GraphElement[guid] as Line;
                if (baseLine != null)
                {
                    if (m_ProcDef.GraphRelation.ContainsKey(guid))
                    {
                        if (!relationedGuid.Contains(guid))
                        {
                            relationedGuid.Add(guid);
                        }
                    }
                }
                else
                {
                    //遍历关联关系行列，查找图元是否存在关联关系
                    foreach (Guid lineGuid in m_ProcDef.GraphRelation.Keys)
                    {
                        Joint joint = m_ProcDef.GraphRelation[lineGuid].Find(lineGuid, guid);
                        if (joint != default(Joint))
                        {
                            // Only lines ending on the shape count. A line starting at a deleted
                            // shape changes no surviving node's outgoing steps.
                            if (joint.LinePort == ConnectPoint.EndPoint)
                            {
                                if (!relationedGuid.Contains(lineGuid))
                                {
                                    relationedGuid.Add(lineGuid);
                                }
                            }
                        }
                    }
                }
            }
            List<Guid> rArr = new List<Guid>();
            foreach (Guid guid in relationedGuid)
            {
                // Lines with a single joint have no source-target pair to report.
                if (m_ProcDef.GraphRelation[guid].Count == 2)
                {
                    Joint joint = m_ProcDef.GraphRelation[guid].Find(guid, ConnectPoint.BeginPoint);
                    if (joint != default(Joint))
                    {
                        rArr.Add(joint.ShapeID);
                    }
                }
            }
            return rArr.ToArray();
        }

        /// <summary>
        /// 初始化工作流
        /// </summary>
        /// <param name="rect"></param>
        public void InitializeWorkFlow(Rectangle rect)
        {
            // The start and end shapes are centered horizontally in rect. The start sits 20 below
            // rect's top, and the end sits 400 below the start. For example, rect (0,0,800,600)
            // with a start width of 40 gives sx 380. No joint links the two, no undo snapshot is
            // taken and no event is raised.
            int sx = rect.Left + (rect.Width - DefShapeSize.StartSize.Width) / 2;
            int sy = rect.Top + 20;
            int ex = rect.Left + (rect.Width - DefShapeSize.EndSize.Width) / 2;
            int ey = sy + 400;

            CreateStart((int)NodeType.FreeSend, sx, sy, DefShapeSize.StartSize);
            CreateEnd((int)NodeType.Completed, ex, ey, DefShapeSize.EndSize);
        }
        #endregion
        #region 显示流程图相关的方法——恢复之前操作或之后的操作
        /// <summary>
        /// Popup restores the redo snapshot. Handlers are then attached to every element and node
        /// in the restored collections, and each node's Parent is set back to m_ProcDef. Elements
        /// get only PropertyValueChanged here, whereas AddShape also attaches GetPropertyValue.
        /// </summary>
        public void Redo()
        {
            m_ProcDef.Popup(StackType.Redo);
            foreach (BaseShape bs in m_ProcDef.GraphElement.Values)
            {
                bs.PropertyValueChanged += new BaseShape.PropertyValueChangedEventHandler(m_ProcDef.ChangePropertyValue);
            }
            foreach (Node node in m_ProcDef.GraphNode.Values)
            {
                node.Parent = m_ProcDef;
                node.GetPropertyValue += new Node.GetPropertyValueEventHandler(m_ProcDef.GetPropertyValue);
                node.PropertyValueChanged += new Node.PropertyValueChangedEventHandler(m_ProcDef.ChangePropertyValue);
            }
        }
        /// <summary>
        /// Same restore sequence as Redo, reading the undo stack instead.
        /// </summary>
        public void Undo()
        {
            m_ProcDef.Popup(StackType.Undo);
            foreach (BaseShape bs in m_ProcDef.GraphElement.Values)
            {
                bs.PropertyValueChanged += new BaseShape.PropertyValueChangedEventHandler(m_ProcDef.ChangePropertyValue);
            }
            foreach (Node node in m_ProcDef.GraphNode.Values)
            {
                node.Parent = m_ProcDef;
                node.GetPropertyValue += new Node.GetPropertyValueEventHandler(m_ProcDef.GetPropertyValue);
                node.PropertyValueChanged += new Node.PropertyValueChangedEventHandler(m_ProcDef.ChangePropertyValue);
            }
        }
        #endregion
        #region 移动图元相关的方法
        /// <summary>
        /// 移动某个图元
        /// </summary>
        /// <param name="guid">图元的GUID</param>
        public void MoveSingleShape(ref Dictionary<Guid, BaseShape> adShapeTable, Guid guid,Keys key,object[] paramers,bool isSetLoc)
        {
            //1.首先保存移动之前的图的状态
            m_ProcDef.Push();
            
            //2.判断图元是否为连接线
            if (m_ProcDef.GraphElement[guid] is Line)
            {
                // paramers carries the drag details: slot 0 holds the CursorLocation for a line,
                // and slots 1 and 2 hold the source and destination points for a shape. The undo
                // snapshot is pushed before this check, so a return here still leaves a snapshot
                // on the stack.
                if (adShapeTable.ContainsKey(guid))
                {
                    Line lbs = adShapeTable[guid] as Line;
                    if (lbs == null)
                    {
                        return;
                    }
                    AdjustLineCoordinate(lbs ,guid,
                    (CursorLocation)paramers[0],true, key);
                }
            }
            else
            {
                // isCreateCondition is true on both paths here, so snapping may raise
                // CreateNextSteps.
                AdjustShapeCoordinate(ref adShapeTable,guid, (Point)paramers[1], (Point)paramers[2],true,key);
            }
            // Commits the previews after any snapping has adjusted them and their joints.
            ReplaceSourceShape(adShapeTable, isSetLoc);
        }
        
        /// <summary>
        /// 移动多个图元
        /// </summary>
        /// <param name="adShapeTable"></param>
        /// <param name="isSetLoc"></param>
        public void MoveMultiShape(Dictionary<Guid, BaseShape> adShapeTable, bool isSetLoc)
        {
            // Commits group-move previews as they are. No snapping happens and GraphRelation is
            // left unchanged, so joints stay with the same lines.
            m_ProcDef.Push();
            ReplaceSourceShape(adShapeTable, isSetLoc);
        }

        /// <summary>
        /// 替换源图元
        /// </summary>
        /// <param name="dstShapeList"></param>
        /// <param name="isSetLoc"></param>
        private void ReplaceSourceShape(Dictionary<Guid, BaseShape> dstShapeList, bool isSetLoc)
        {
            // Each non-null preview takes the place of its original under the same key; the
            // indexer adds the entry if the key is absent. Handlers are attached to the preview so
            // it reports property changes to m_ProcDef. GraphNode entries are not replaced; only
            // their display location is refreshed, and only when isSetLoc is set.
            foreach (Guid guid in dstShapeList.Keys)
            {
                BaseShape bs = dstShapeList[guid];
                if (bs != null)
                {
                    bs.PropertyValueChanged += new BaseShape.PropertyValueChangedEventHandler(m_ProcDef.ChangePropertyValue);
                    bs.GetPropertyValue += new BaseShape.GetPropertyValueEventHandler(m_ProcDef.GetPropertyValue);
                    m_ProcDef.GraphElement[guid] = bs;//这个时候删除了源线条，而真正体现图元对象一定具有唯一性，所以采用了替换
                    if (isSetLoc)
                    {
                        SetShapeLocation(bs);
                    }
                }
            }
        }
        #endregion
        #region 数字化仪相关的方法，设置位置
        /// <summary>
        /// 设置图元的数字标示
        /// </summary>
        /// <param name="bs"></param>
        public void SetShapeLocation(BaseShape bs)
        {
            // Needs both the converter and an element; otherwise nothing changes.
            if (pointToRuler == null || bs == null)
            {
                return;
            }
            Point localPoint = bs.Location;
            Point displayPoint = pointToRuler(localPoint);//进制转换
            // IsLocChanged is cleared on the element, and below on its Node, alongside the
            // refreshed display location.
            bs.IsLocChanged = false;
            bs.DisplayLocation = displayPoint;
            
            //如果节点容器中存在
            if (m_ProcDef.GraphNode.ContainsKey(bs.NodeID))
            {
                // Only shapes have Node entries, so lines never reach this branch.
                m_ProcDef.GraphNode[bs.NodeID].IsLocChanged = false;
                m_ProcDef.GraphNode[bs.NodeID].DisplayLocation = displayPoint;
            }
        }
        #endregion
        #region 图形对齐 包括横向对齐 与纵向对齐
        /// <summary>
        /// 中心平行
        /// </summary>
        /// <param name="listAlignShapes"></param>
        /// <param name="orientation"></param>
        public void AlignCenterShapes(List<Guid> listAlignShapes, int orientation)
        {
            //保存当前状态
            m_ProcDef.Push();
            //筛选图元，要求元素个数大于等于2
            List<Guid> tempGuid = new List<Guid>();
            // Lines are dropped, and at least two shapes must remain. The undo snapshot is already
            // pushed, so a call with fewer shapes still records one.
            foreach (Guid guid in listAlignShapes)
            {
                if (m_ProcDef.GraphElement[guid].Stepstyle != ShapeStyle.Line)
                {
                    tempGuid.Add(guid);
                }
            }
            if (tempGuid.Count < 2)
            {
                return;
            }

            // The first shape in the caller's order is the anchor and does not move.
            Guid baseGuid = tempGuid[0];//选择第一个元素
            Point basePoint = m_ProcDef.GraphElement[baseGuid].Center;//获取图元中心坐标
            //把第一个元素从tempGuid中移除
            tempGuid.RemoveAt(0);
            foreach (Guid guid in tempGuid)
            {
                Point newPoint = m_ProcDef.GraphElement[guid].Center;//以第一个图元的中心为基准对齐
                Point dstPoint;
                //依据纵横方向，计算移动图形的目标位置
                if (orientation == 0)
                {
                    // Orientation 0 lines centers up on the anchor's X. For example, anchor
                    // (200,100) and shape (260,300) give a target of (200,300). Any other value
                    // lines them up on Y.
                    dstPoint = new Point(basePoint.X, newPoint.Y);
                }
                else
                {
                    dstPoint = new Point(newPoint.X, basePoint.Y);
                }
                List<Guid> shapes = new List<Guid>();
                shapes.Add(guid);
                //构造一个临时图元容器
                Dictionary<Guid, BaseShape> tmpShapes = CreateTempShape(shapes, newPoint, dstPoint, Keys.None);
                // Each shape moves on its own through a single-item CreateTempShape, which also
                // stretches its joined lines. It is committed at once, so the next shape reads the
                // updated diagram.
                ReplaceSourceShape(tmpShapes, true);
            }
        }
        /// <summary>
        /// 水平布局等分节点
        /// </summary>
        /// <param name="listAlignShapes"></param>
        /// <param name="orientation"></param>
        public void AlignEquidistantShapes(List<Guid> listAlignShapes, int orientation)
        {
            // 保存当前状态
            m_ProcDef.Push();
            // Sorts the shapes by center coordinate along the axis. At least three are needed,
            // since the first and last stay fixed and only the inner shapes move.
            List<Guid> shapeGuids = GetSortedShapeList(listAlignShapes, orientation);
            if (shapeGuids.Count < 3)
            {
                return;
            }
            int start, space;
            int len = shapeGuids.Count - 1;
            if (orientation == 0)
            {
                Point pointStart = this.m_ProcDef.GraphElement[shapeGuids[0]].Center;
                start = pointStart.X;
                Point pointEnd = this.m_ProcDef.GraphElement[shapeGuids[len]].Center;
                // Integer division can leave a remainder, which ends up in the last gap. For
                // example, if the sorted centers are 100, 130, 250 and 404, space is 304/3 = 101.
                // The inner shapes move to 201 and 302, and the final gap is 102.
                space = (pointEnd.X - start) / len;
            }
            else
            {
                Point pointStart = this.m_ProcDef.GraphElement[shapeGuids[0]].Center;
                start = pointStart.Y;
                space = (this.m_ProcDef.GraphElement[shapeGuids[len]].Center.Y - start) / len;
            }

            List<Guid> shapes = new List<Guid>();
            // Starts at 1 and stops before len, so the two outer shapes never move.
            for (int i = 1; i < len; i++)
            {
                Point point = this.m_ProcDef.GraphElement[shapeGuids[i]].Center;
                Point dstPoint;
                if (orientation == 0)
                {
                    dstPoint = new Point(start + (i * space), point.Y);
                }
                else
                {
                    dstPoint = new Point(point.X, start + (i * space));
                }
                shapes.Clear();
                shapes.Add(shapeGuids[i]);
                Dictionary<Guid, BaseShape> tmpShapes = CreateTempShape(shapes, point, dstPoint, Keys.None);
                // Committed per shape with a location refresh, as in AlignCenterShapes.
                this.ReplaceSourceShape(tmpShapes, true);
            }
        }

        /// <summary>
        /// 水平不等距布局
        /// </summary>
        /// <param name="listAlignShapes"></param>
        /// <param name="orientation"></param>
        /// <param name="mode"></param>
        public void AlignInequidistantShapes(List<Guid> listAlignShapes, int orientation, int mode)
        {
            // Spreads shapes apart by growing steps: in sorted order, shape i moves i times
            // 20·mode along the axis, and the first stays put. For example, mode 1 moves the
            // second shape by 20 and the third by 40; mode 0 moves nothing.
            m_ProcDef.Push();
            List<Guid> shapeGuids = this.GetSortedShapeList(listAlignShapes, orientation);
            if (shapeGuids.Count < 2)
            {
                return;
            }
            Point source, dest;
            int districts = 20 * mode;
            List<Guid> shapes = new List<Guid>();
            for (int i = 1; i < (shapeGuids.Count); i++)
            {
                source = this.m_ProcDef.GraphElement[shapeGuids[i]].Center;
                if (orientation == 0)
                {
                    dest = new Point(source.X + (i * districts), source.Y);
                }
                else
                {
                    dest = new Point(source.X, source.Y + (i * districts));
                }
                shapes.Clear();
                shapes.Add(shapeGuids[i]);
                Dictionary<Guid, BaseShape> tmpShapes = CreateTempShape(shapes, source, dest, Keys.None);
                this.ReplaceSourceShape(tmpShapes, true);
            }
        }
        #endregion
        #region 私有函数
        /// <summary>
        /// 产生下一个节点名字
        /// </summary>
        /// <param name="ss"></param>
        /// <returns></returns>
        private string GenerateNodeName(ShapeStyle ss)
        {
            // Returns the style's prefix plus the lowest positive index not used by elements of
            // that style. For example, if state1 and state3 exist, the result is state2.
            string strRule = this.GetNameRule(ss);//获取节点名字
            string strIndex = this.GetNextIndex(ss, strRule).ToString();//获取节点的序列号
            return strRule + strIndex;
        }
        /// <summary>
        /// 创建节点
        /// </summary>
        /// <param name="bs"></param>
        /// <returns></returns>
        private Node CreateNode(BaseShape bs)
        {
            //1.对不可构成节点的类型进行了过滤
            if (bs.DrawStyle < 0)
            {
                // A negative DrawStyle marks an element that cannot be a node. A detached Node
                // with Guid.Empty is returned, and nothing is added to GraphNode.
                return new Node(m_ProcDef, System.Guid.Empty);
            }
            //2.根据节点的基本定义（模板类型）开始创建实例
            Node circleNode;
            // NodeType picks the Node subclass: SourceMailed and TargetMailed give VirtualNode,
            // SubFlowSplit and SubFlowJoin give SubFlowNode, and all other types give RealNode.
            NodeType drawStyle = (NodeType)bs.DrawStyle;
            switch (drawStyle)
            {
                case NodeType.SourceMailed:
                    circleNode = new VirtualNode(m_ProcDef, bs.NodeID, bs.Name, drawStyle);
                    break;
                case NodeType.TargetMailed:
                    circleNode = new VirtualNode(m_ProcDef, bs.NodeID, bs.Name, drawStyle);
                    break;
                case NodeType.SubFlowSplit:
                    circleNode = new SubFlowNode(m_ProcDef, bs.NodeID, bs.Name, drawStyle);
                    break;
                case NodeType.SubFlowJoin:
                    circleNode = new SubFlowNode(m_ProcDef, bs.NodeID, bs.Name, drawStyle);
                    break;
                default:
                    circleNode = new RealNode(m_ProcDef, bs.NodeID, bs.Name, drawStyle);//产生一个真实节点对象
                    break;
            }
            //3.设置节点的相关属性
            circleNode.Text = bs.Text;
            circleNode.TextFont = bs.TextFont;
            circleNode.TextColor = bs.TextColor;
            circleNode.PenColor = bs.PenColor;
            circleNode.PenStyle = bs.PenStyle;
            circleNode.PenWidth = bs.PenWidth;
            // bs must be a Shape here; every caller in this class passes one.
            circleNode.GraphColor = ((Shape)bs).GraphColor;
            circleNode.IsLocChanged = false;
            circleNode.DisplayLocation = bs.DisplayLocation;
            // The node forwards property reads and writes to the definition, just as its shape
            // does.
            circleNode.PropertyValueChanged += new Node.PropertyValueChangedEventHandler(m_ProcDef.ChangePropertyValue);
            circleNode.GetPropertyValue += new Node.GetPropertyValueEventHandler(m_ProcDef.GetPropertyValue);
            //4.把该对象加入到节点容器中
            m_ProcDef.GraphNode.Add(circleNode.NodeID, circleNode);
            return circleNode;
        }
        /// <summary>
        /// 产生线条
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private Guid CreateLine(int nType, int x, int y, Size sz)
        {
            // The line runs from (x,y) to (x,y) plus sz. For example, (100,50) with size (40,30)
            // ends at (140,80).
            List<Point> pointArr = new List<Point>();//传进来的是线条的起点坐标
            pointArr.Add(new Point(x, y));
            pointArr.Add(new Point(x + sz.Width, y + sz.Height));//封装成一组线条可形成的关键点
            // LoadLine sets DrawStyle to -1, and it is then replaced by nType. The split and join
            // helpers pass 0, and CreateShape passes -1.
            Line lbs = LoadLine(pointArr);//转换成线条对象
            lbs.Name = GenerateNodeName(ShapeStyle.Line);//产生线条名字
            lbs.Stepstyle = ShapeStyle.Line;//线条的类型是Line线条
            lbs.Text = "";
            lbs.DrawStyle = nType;
            AddShape(lbs);//图元加入图元容器中
            return lbs.NodeID;//返回图元ID
        }
        /// <summary>
        /// 加载线条
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns>
        private Guid CreateLine(int nType, Point sp, Point ep)
        {
            // Same as the size-based overload, but with explicit begin and end points;
            // CreateLinkLine uses it.
            List<Point> pointArr = new List<Point>();
            pointArr.Add(sp);
            pointArr.Add(ep);

            Line lbs = LoadLine(pointArr);
            lbs.Name = GenerateNodeName(ShapeStyle.Line);
            lbs.Stepstyle = ShapeStyle.Line;
            lbs.Text = "";
            lbs.DrawStyle = nType;
            AddShape(lbs);
            return lbs.NodeID;
        }
        /// <summary>
        /// 重新加载线条
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns>
        private Line LoadLine(List<Point> ep)
        {
            // Chains consecutive points into segments, so n points give n-1 segments and fewer
            // than two give none. DrawStyle -1 marks the element as a line, which CreateNode
            // treats as not a node.
            Line lineBS = new Line();
            for (int i = 0; i < ep.Count - 1; i++)
            {
                lineBS.AddLine(ep[i], ep[i + 1]);
            }
            lineBS.Text = "";
            lineBS.Stepstyle = ShapeStyle.Line;
            lineBS.DrawStyle = -1;

            // The display location is computed before the caller names or registers the line.
            SetShapeLocation(lineBS);
            return lineBS;
        }
        /// <summary>
        /// 产生开始图标
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private Guid CreateStart(int nType, int x, int y, Size sz)
        {
            // Loads the circle, names it, takes its default text from column 3 of the
            // configuration row for nType, registers it and creates its Node. nType must index an
            // existing configuration row.
            Shape bs = LoadStart(nType, x, y, sz.Width, sz.Height);
            bs.Name = GenerateNodeName(ShapeStyle.Start);
            bs.Stepstyle = ShapeStyle.Start;
            bs.Text = m_ProcDef.WfConfig.NodeConfig[nType, 3];//用nType来找配置文件预设的模板类型
            bs.DrawStyle = nType;
            AddShape(bs);
            CreateNode(bs);
            return bs.NodeID;
        }
        /// <summary>
        /// 加载图片标签
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        private Shape LoadStart(int nType, int x, int y, int w, int h)
        {
            // Start shapes are built from a circle in the given rectangle.
            Shape bs = new Shape();
            bs.AddCircle(new Rectangle(x, y, w, h));
            bs.Stepstyle = ShapeStyle.Start;
            bs.DrawStyle = nType;
            SetShapeLocation(bs);
            return bs;
        }
        /// <summary>
        /// 创建状态
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private Guid CreateState(int nType, int x, int y, Size sz)
        {
            // State shapes follow the same sequence as start shapes but use a rectangle outline.
            Shape bs = LoadState(nType, x, y, sz.Width, sz.Height);
            bs.Name = GenerateNodeName(ShapeStyle.State);
            bs.Stepstyle = ShapeStyle.State;
            bs.Text = m_ProcDef.WfConfig.NodeConfig[nType, 3];
            bs.DrawStyle = nType;
            AddShape(bs);
            CreateNode(bs);
            return bs.NodeID;
        }
        /// <summary>
        /// 读取图片
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        private Shape LoadState(int nType, int x, int y, int w, int h)
        {
            // The configured picture for nType, if any, supplies PicSize. The bitmap is cloned,
            // its size is read and the clone is disposed, so the configured image itself is not
            // disposed.
            Shape bs = new Shape();
            bs.AddRectangle(new Rectangle(x, y, w, h));
            bs.Stepstyle = ShapeStyle.State;
            bs.DrawStyle = nType;

            //从图片集合里面获取相应的图片
            if (m_ProcDef.WfConfig.Pictures[nType] != null)
            {
                Bitmap tmpMap = (Bitmap)m_ProcDef.WfConfig.Pictures[nType].Clone();//产生对应的图片信息
                bs.PicSize = tmpMap.Size;//将图片大小附加到基本图元里面
                tmpMap.Dispose();
            }

            SetShapeLocation(bs);
            return bs;
        }
        /// <summary>
        /// 产生接合图标
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private Guid CreateJoin(int nType, int x, int y, Size sz)
        {
            // Join shapes get no default text, unlike start, state and end shapes.
            Shape bs = LoadJoin(nType, x, y, sz.Width, sz.Height);
            bs.Name = GenerateNodeName(ShapeStyle.Join);
            bs.Stepstyle = ShapeStyle.Join;
            bs.Text = "";
            bs.DrawStyle = nType;
            AddShape(bs);
            CreateNode(bs);
            return bs.NodeID;
        }
        /// <summary>
        /// 附加接合处的线段
        /// </summary>
        /// <param name="guid"></param>
        private void AppendJoinLine(Guid guid)
        {
            // Adds the join's fan-in: two lines converging on connect point 0 and one leaving
            // connect point 1, then wires their joints and degrees. Returns early if guid is not a
            // join shape.
            Shape bs = m_ProcDef.GraphElement[guid] as Shape;
            if (bs == null)
            {
                return;
            }
            if (bs.Stepstyle != ShapeStyle.Join)
            {
                return;
            }
            Guid[] arrID = new Guid[3];
            //创建线段
            Point p = bs.ConnectPoints[0];
            // The incoming lines start 40 to the left or right of connect point 0, 30 above it,
            // and end on it. With connect point 0 at (200,100), they run from (160,70) and from
            // (240,70) to (200,100). The outgoing line drops 30 from connect point 1.
            arrID[0] = CreateLine(0, p.X - 40, p.Y - 30, new Size(40, 30));
            arrID[1] = CreateLine(0, p.X + 40, p.Y - 30, new Size(-40, 30));
            p = bs.ConnectPoints[1];
            arrID[2] = CreateLine(0, p.X, p.Y, new Size(0, 30));

            // The join and its three lines make at least four elements; with fewer, the wiring is
            // skipped.
            if (m_ProcDef.GraphElement.Count < 4)
            {
                return;
            }
            //修改图元的输入输出度
            bs.InCount = 2;
            bs.OutCount = 1;

            // A line's InCount is 1 when its begin is joined, and its OutCount is 1 when its end
            // is joined. The join gets InCount 2 and OutCount 1. Each incoming line's end joins
            // port 0 at point 0, and the outgoing line's begin joins port 1 at point 1.
            Line lineBs = m_ProcDef.GraphElement[arrID[0]] as Line;
            if (lineBs != null)
            {
                lineBs.OutCount = 1;

                //添加连接关系
                SetGraphRelation(arrID[0], 1, 1, bs.NodeID, 0, 0);
            }
            lineBs = m_ProcDef.GraphElement[arrID[1]] as Line;
            if (lineBs != null)
            {
                lineBs.OutCount = 1;
                SetGraphRelation(arrID[1], 1, 1, bs.NodeID, 0, 0);
            }
            lineBs = m_ProcDef.GraphElement[arrID[2]] as Line;
            if (lineBs != null)
            {
                lineBs.InCount = 1;
                SetGraphRelation(arrID[2], 0, 0, bs.NodeID, 1, 1);
            }
        }


        /// <summary>
        /// 设置连接关系
        /// </summary>
        /// <param name="lineID"></param>
        /// <param name="linePort"></param>
        /// <param name="linePoint"></param>
        /// <param name="shapeID"></param>
        /// <param name="shapePort"></param>
        /// <param name="shapePoint"></param>
        private void SetGraphRelation(Guid lineID, int linePort, int linePoint, Guid shapeID, int shapePort, int shapePoint)
        {
            //1.如果关联关系中已经存在了关联，那么只修改关联关系
            Relation RelationSN;
            // Keeps one joint per line-shape pair. If the line already has a joint with this
            // shape, that joint's ports and points are overwritten; otherwise a new joint is
            // appended.
            if (m_ProcDef.GraphRelation.ContainsKey(lineID))
            {
                RelationSN = m_ProcDef.GraphRelation[lineID];
                Joint jo = RelationSN.Find(lineID, shapeID);
                if (jo != default(Joint))
                {
                    jo.LinePort = linePort;
                    jo.LinePoint = linePoint;
                    jo.ShapePort = shapePort;
                    jo.ShapePoint = shapePoint;
                }
                else
                {
                    RelationSN.Add(new Joint(lineID, linePort, linePoint, shapeID, shapePort, shapePoint));
                }
            }
            else//2.如果关联关系不存在，那么添加关联关系
            {
                // A line without joints has no entry yet, so its relation is created here with the
                // first joint.
                RelationSN = new Relation();
                RelationSN.Add(new Joint(lineID, linePort, linePoint, shapeID, shapePort, shapePoint));
                m_ProcDef.GraphRelation.Add(lineID, RelationSN);
            }
        }
        /// <summary>
        /// 加载图片标签
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        private Shape LoadJoin(int nType, int x, int y, int w, int h)
        {
            // Join shapes use a rectangle outline.
            Shape bs = new Shape();
            bs.AddRectangle(new Rectangle(x, y, w, h));
            bs.Stepstyle = ShapeStyle.Join;
            bs.DrawStyle = nType;

            SetShapeLocation(bs);
            return bs;
        }
        /// <summary>
        /// 产生分叉图标
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private Guid CreateSplit(int nType, int x, int y, Size sz)
        {
            // Same sequence as CreateJoin, but for a split shape.
            Shape bs = LoadSplit(nType, x, y, sz.Width, sz.Height);
            bs.Name = GenerateNodeName(ShapeStyle.Split);
            bs.Stepstyle = ShapeStyle.Split;
            bs.Text = "";
            bs.DrawStyle = nType;
            AddShape(bs);
            CreateNode(bs);
            return bs.NodeID;
        }
        /// <summary>
        /// 附加分叉线
        /// </summary>
        /// <param name="guid"></param>
        private void AppendSplitLine(Guid guid)
        {
            // Adds the split's fan-out: one line arriving at connect point 0 from 30 above, and
            // two lines leaving connect point 1 toward 40 left and 40 right, 30 down. With connect
            // point 1 at (200,140), the outgoing lines end at (160,170) and (240,170).
            Shape bs = m_ProcDef.GraphElement[guid] as Shape;
            if (bs == null)
            {
                return;
            }
            if (bs.Stepstyle != ShapeStyle.Split)
            {
                return;
            }
            Guid[] arrID = new Guid[3];
            //创建线段
            Point p = bs.ConnectPoints[0];
            arrID[0] = CreateLine(0, p.X, p.Y - 30, new Size(0, 30));
            p = bs.ConnectPoints[1];
            arrID[1] = CreateLine(0, p.X, p.Y, new Size(-40, 30));
            arrID[2] = CreateLine(0, p.X, p.Y, new Size(40, 30));

            // Same four-element guard as in AppendJoinLine.
            if (m_ProcDef.GraphElement.Count < 4)
            {
                return;
            }
            //修改图元的输入输出度
            bs.InCount = 1;
            bs.OutCount = 2;

            // The split has InCount 1 and OutCount 2. The incoming line's end joins port 0 at
            // point 0, and both outgoing lines' begins join port 1 at point 1.
            Line pBs = m_ProcDef.GraphElement[arrID[0]] as Line;
            if (pBs != null)
            {
                pBs.OutCount = 1;
                SetGraphRelation(arrID[0], 1, 1, bs.NodeID, 0, 0);
            }
            pBs = m_ProcDef.GraphElement[arrID[1]] as Line;
            if (pBs != null)
            {
                pBs.InCount = 1;
                SetGraphRelation(arrID[1], 0, 0, bs.NodeID, 1, 1);
            }
            pBs = m_ProcDef.GraphElement[arrID[2]] as Line;
            if (pBs != null)
            {
                pBs.InCount = 1;
                SetGraphRelation(arrID[2], 0, 0, bs.NodeID, 1, 1);
            }
        }

        /// <summary>
        /// 加载图片标签
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        private Shape LoadSplit(int nType, int x, int y, int w, int h)
        {
            // Split shapes use a rectangle outline.
            Shape bs = new Shape();
            bs.AddRectangle(new Rectangle(x, y, w, h));
            bs.Stepstyle = ShapeStyle.Split;
            bs.DrawStyle = nType;
            SetShapeLocation(bs);
            return bs;
        }

        /// <summary>
        /// 产生终点图标
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        private Guid CreateEnd(int nType, int x, int y, Size sz)
        {
            // End shapes follow the same sequence as start shapes, with text from the same
            // configuration column.
            Shape bs = LoadEnd(nType, x, y, sz.Width, sz.Height);
            bs.Name = GenerateNodeName(ShapeStyle.End);
            bs.Stepstyle = ShapeStyle.End;
            bs.Text = m_ProcDef.WfConfig.NodeConfig[nType, 3];
            bs.DrawStyle = nType;
            AddShape(bs);
            CreateNode(bs);
            return bs.NodeID;
        }

        /// <summary>
        /// 加载图片标签
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        private Shape LoadEnd(int nType, int x, int y, int w, int h)
        {
            // End shapes are built from a circle, like start shapes.
            Shape bs = new Shape();
            bs.AddCircle(new Rectangle(x, y, w, h));
            bs.Stepstyle = ShapeStyle.End;
            bs.DrawStyle = nType;
            SetShapeLocation(bs);
            return bs;
        }

        /// <summary>
        /// 加入图元列表
        /// </summary>
        /// <param name="bShape"></param>
        private void AddShape(BaseShape bShape)
        {
            // Every element added through here reports property reads and changes to the
            // definition.
            bShape.PropertyValueChanged += new BaseShape.PropertyValueChangedEventHandler(m_ProcDef.ChangePropertyValue);
            bShape.GetPropertyValue += new BaseShape.GetPropertyValueEventHandler(m_ProcDef.GetPropertyValue);
            // Elements are keyed by NodeID, and Dictionary.Add throws ArgumentException if the id
            // is already registered.
            m_ProcDef.GraphElement.Add(bShape.NodeID, bShape);
        }

        /// <summary>
        /// 获得命名规则
        /// </summary>
        /// <param name="nType"></param>
        /// <returns></returns>
        private string GetNameRule(ShapeStyle nType)
        {
            // Each listed style has a fixed lowercase prefix; styles not listed get an empty
            // prefix.
            string strReturn = "";//shape name

            switch (nType)
            {
                case ShapeStyle.Line:
                    strReturn = "line";
                    break;
                case ShapeStyle.Start:
                    strReturn = "start";
                    break;
                case ShapeStyle.State:
                    strReturn = "state";
                    break;
                case ShapeStyle.Split:
                    strReturn = "split";
                    break;
                case ShapeStyle.Join:
                    strReturn = "join";
                    break;
                case ShapeStyle.End:
                    strReturn = "end";
                    break;
            }
            return strReturn;
        }
        /// <summary>
        /// 获取节点下次命名的索引
        /// </summary>
        /// <param name="ns"></param>
        /// <param name="nRule"></param>
        /// <returns></returns>
        private int GetNextIndex(ShapeStyle ns, string nRule)
        {
            // Collects the numeric suffixes of all existing names of this style by stripping the
            // prefix's length. Names of a style are expected to be the prefix followed by an
            // integer, since int.Parse throws FormatException otherwise.
            List<int> arr = new List<int>();
            //获取形状单元的名字字符串中为数字的部分存放到一个整数列表里
            if (m_ProcDef.GraphElement.Count > 0)
            {
                foreach (BaseShape bs in m_ProcDef.GraphElement.Values)
                {
                    if (bs.Stepstyle == ns)
                    {
                        //构造string的构造字符串
                        StringBuilder nBuilder = new StringBuilder();
                        //在节点名称追加Name
                        nBuilder.Append(bs.Name);
                        //去掉名字字符串中命名规则的前缀
                        nBuilder.Remove(0, nRule.Length);
                        //parse为转化成数值型的意思
                        arr.Add(int.Parse(nBuilder.ToString()));
                    }
                }
            }
            //查找最小的未使用序号
            int nInt = 1;
            // Returns the smallest positive index missing from the list; for example, suffixes 1,
            // 2 and 4 give 3. The loop ends because the list is finite.
            while (true)
            {
                if (!arr.Contains(nInt))//如果列表不包含该序号
                {
                    return nInt;
                }
                nInt++;
            }
        }

        /// <summary>
        /// 判断某个图元点位是否需要调整，如果点位已经被串接则不需要调整
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool IsAdjust(BaseShape bs, int mode)
        {
            // Decides whether one side of a shape has room for another line. Mode 0 compares
            // InCount with configuration column 0, and mode 1 compares OutCount with column 1.
            // Non-shapes get false. A DrawStyle beyond the configuration rows, or a cell holding
            // "n", counts as having no limit.
            Shape lbs = bs as Shape;
            if (lbs == null)
            {
                return false;
            }
            int shapeStyle = lbs.DrawStyle;
            if ((shapeStyle>= m_ProcDef.WfConfig.NodeConfig.GetLength(0)))
            {
                return true;
            }

            if (m_ProcDef.WfConfig.NodeConfig[shapeStyle, mode] == "n")
            {
                return true;
            }
            else
            {
                int inout = 0;
                switch (mode)
                {
                    case 0:
                        inout = bs.InCount;
                        break;
                    case 1:
                        inout = bs.OutCount;
                        break;
                }
                // Room exists while the count is below the configured limit. For example, a limit
                // of "1" with OutCount 1 gives false.
                if (inout < System.Convert.ToInt32(m_ProcDef.WfConfig.NodeConfig[shapeStyle, mode]))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 验证前后节点响应关系是否受限制
        /// </summary>
        /// <param name="preNodeID"></param>
        /// <param name="postNodeID"></param>
        /// <returns></returns>
        public bool CheckResponseRestriction(Guid preNodeID, Guid postNodeID)
        {
            // Ids without a Node, such as Guid.Empty from an unjoined line end, are never
            // restricted.
            if (!m_ProcDef.GraphNode.ContainsKey(preNodeID))
            {
                return true;
            }
            if (!m_ProcDef.GraphNode.ContainsKey(postNodeID))
            {
                return true;
            }
            NodeType preType = m_ProcDef.GraphNode[preNodeID].StepType;
            // This is the only restriction: a Decision, Task or Completed node may not lead
            // directly into a SourceMailed node.
            if (preType == NodeType.Decision || preType == NodeType.Task || preType == NodeType.Completed)
            {
                if (m_ProcDef.GraphNode[postNodeID].StepType == NodeType.SourceMailed)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 是否需要根据转移条件创建新的图元
        /// </summary>
        /// <param name="nodeID"></param>
        public void CreateShapeByCondition(Guid nodeID)
        {
            // Rebuilds a node's outgoing link lines from its transition list. Only RealNode
            // entries are handled. Each tree entry's Name must be a Guid string naming a target
            // node, because new Guid throws FormatException otherwise.
            if (!m_ProcDef.GraphNode.ContainsKey(nodeID))
            {
                return;
            }
            RealNode node = m_ProcDef.GraphNode[nodeID] as RealNode;
            if (node == null)
            {
                return;
            }

            List<Guid> curNextSteps = new List<Guid>();
            TreeViewManager.TreeViewData nList = node.TransitionList;
            foreach (TreeViewManager.TreeNodeData tn in nList.Nodes)
            {
                Guid g = new Guid(tn.Name);
                curNextSteps.Add(g);
            }

            // An empty list removes every line leaving the node; otherwise the existing links are
            // reconciled with the list.
            if (curNextSteps.Count == 0)
            {
                DelAllNextSteps(nodeID);
                return;
            }
            CreateMultiNextSteps(nodeID, curNextSteps);
        }
        /// <summary>
        /// 根据连接关系获取下一步节点
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private List<Guid> GetNextSteps(Guid guid)
        {
            // Lists the real nodes reachable from guid by following joined lines, passing through
            // any non-RealNode by recursion. For example, A feeding a split that fans out to B and
            // C gives B and C. Each joined line's target must have a GraphNode entry.
            List<Guid> nextSteps = new List<Guid>();
            foreach (Guid lineID in m_ProcDef.GraphRelation.Keys)
            {
                Relation relation = m_ProcDef.GraphRelation[lineID];
                int startIndex = relation.FindIndex(lineID, ConnectPoint.BeginPoint);
                if (startIndex > -1 && relation[startIndex].ShapeID == guid)
                {
                    int endIndex = relation.FindIndex(lineID, ConnectPoint.EndPoint);

                    if (endIndex > -1)
                    {
                        Guid destGuid = relation[endIndex].ShapeID;
                        if (m_ProcDef.GraphNode[destGuid] is RealNode)
                        {
                            nextSteps.Add(destGuid);
                        }
                        else
                        {
                            nextSteps.AddRange(GetNextSteps(destGuid));
                        }
                    }
                }
            }
            return nextSteps;
        }

        /// <summary>
        /// 根据关联关系获取下一步节点及其连线
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private Dictionary<Guid, Guid> GetNextStepsByRelation(Guid guid)
        {
            // Like GetNextSteps, but maps each reachable real node to the line that leaves guid on
            // the way to it. Targets behind a virtual node all map to the line entering that node.
            // A later line overwrites an earlier one for the same target.
            Dictionary<Guid, Guid> nextSteps = new Dictionary<Guid, Guid>();
            foreach (Guid lineID in m_ProcDef.GraphRelation.Keys)
            {
                Relation relation = m_ProcDef.GraphRelation[lineID];
                int startIndex = relation.FindIndex(lineID, ConnectPoint.BeginPoint);
                if (startIndex > -1 && relation[startIndex].ShapeID == guid)
                {
                    int endIndex = relation.FindIndex(lineID, ConnectPoint.EndPoint);
                    if (endIndex > -1)
                    {
                        Guid destGuid = relation[endIndex].ShapeID;
                        if (m_ProcDef.GraphNode[destGuid] is RealNode)
                        {
                            nextSteps[destGuid] = relation[startIndex].LineID;
                        }
                        else
                        {
                            List<Guid> destList = GetNextSteps(destGuid);
                            foreach (Guid dg in destList)
                            {
                                nextSteps[dg] = relation[startIndex].LineID;
                            }
                        }
                    }
                }
            }
            return nextSteps;
        }

        /// <summary>
        /// 判断是否已经存在虚拟节点
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private Guid GetVirtualNode(Guid guid, int mode)
        {
            // Mode 0 looks for a line from guid into a SourceMailed node, and mode 1 for a line
            // into guid from a TargetMailed node. Returns the first match in GraphRelation order,
            // or Guid.Empty if there is none.
            foreach (Guid lineGuid in m_ProcDef.GraphRelation.Keys)
            {
                Guid[] arr = m_ProcDef.GraphRelation[lineGuid].GetLineJoints(lineGuid);
                switch (mode)
                {
                    case 0:
                        if (arr[0] == guid && arr[1] != Guid.Empty && m_ProcDef.GraphNode[arr[1]].StepType == NodeType.SourceMailed)
                        {
                            return arr[1];
                        }
                        break;
                    case 1:
                        if (arr[1] == guid && arr[0] != Guid.Empty && m_ProcDef.GraphNode[arr[0]].StepType == NodeType.TargetMailed)
                        {
                            return arr[0];
                        }
                        break;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// 插入虚拟分支节点
        /// </summary>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        private Guid InsertSplitNode(Guid nodeID)
        {
            //1.按照分支节点的定义创建一个分支节点
            int type = (int)NodeType.SourceMailed;
            // Places a split at the node's left edge, 50 below its bottom, then links the node to
            // the split with a fresh line.
            int x = m_ProcDef.GraphElement[nodeID].LeftD;
            int y = m_ProcDef.GraphElement[nodeID].TopD + m_ProcDef.GraphElement[nodeID].Height + 50;
            Size size = DefShapeSize.SplitSize;
            Guid guid = CreateSplit(type, x, y, size);
            //2.在当前节点与这个分支节点之间创建连线
            CreateLinkLine(nodeID, guid);

            return guid;
        }

        /// <summary>
        /// 插入虚拟聚合节点
        /// </summary>
        /// <param name="nodeID"></param>
        /// <returns></returns>
        private Guid InsertJoinNode(Guid nodeID)
        {
            // Places a join at the node's left edge, 50 above its top, and reroutes every line
            // entering the node through it. Returns the join's id.
            int type = (int)NodeType.TargetMailed;
            Size sz = DefShapeSize.JoinSize;
            int x = m_ProcDef.GraphElement[nodeID].LeftD;
            int y = m_ProcDef.GraphElement[nodeID].TopD - sz.Height - 50;
            Guid guid = CreateJoin(type, x, y, sz);

            List<Guid> preNodeIDList = new List<Guid>();
            List<Guid> delLineIDList = new List<Guid>();

            //查找目标节点的输入端的节点
            foreach (Guid lineguid in m_ProcDef.GraphRelation.Keys)
            {
                // Lines ending at the node are collected for removal. Their sources are remembered
                // only when the line's begin is joined.
                Guid[] arrID = m_ProcDef.GraphRelation[lineguid].GetLineJoints(lineguid);
                if (arrID[1] == nodeID)
                {
                    if (arrID[0] != Guid.Empty)
                    {
                        preNodeIDList.Add(arrID[0]);//添加这个起始节点的Guid
                    }
                    delLineIDList.Add(lineguid);//需要删除的连线
                }
            }
            // Deletion is deferred until enumeration finishes, because DelLinkLine removes entries
            // from GraphRelation. For example, with P and Q feeding N, both lines are removed, and
            // then lines P to the join, Q to the join and the join to N are created.
            foreach (Guid lineGuid in delLineIDList)
            {
                DelLinkLine(lineGuid);
            }
            foreach (Guid preNodeID in preNodeIDList)
            {
                CreateLinkLine(preNodeID, guid);
            }
            CreateLinkLine(guid, nodeID);
            return guid;
        }

        /// <summary>
        /// 删除全部关系中的目标节点
        /// </summary>
        /// <param name="nodeID"></param>
        private void DelAllNextSteps(Guid nodeID)
        {
            // Collects first and deletes afterwards, for the same reason as in InsertJoinNode.
            List<Guid> delLineList = new List<Guid>();
            foreach (Guid lineGuid in m_ProcDef.GraphRelation.Keys)
            {
                Guid[] arrGuid = m_ProcDef.GraphRelation[lineGuid].GetLineJoints(lineGuid);
                if (arrGuid[0] == nodeID)
                {
                    delLineList.Add(lineGuid);
                }
            }
            foreach (Guid guid in delLineList)
            {
                DelLinkLine(guid);
            }
        }

        /// <summary>
        /// 创建单个转移条件
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="childID"></param>
        private void CreateOneNextStep(Guid parentID, Guid childID)
        {
            // Links the parent to the child. A child with no inputs is linked directly, and a
            // child already fed by a join is linked through that join. Otherwise a join is
            // inserted only when the configured input limit requires one.
            int inCount = m_ProcDef.GraphElement[childID].InCount;
            if (inCount == 0)
            {
                CreateLinkLine(parentID, childID);
                return;
            }
            Guid joinID = this.GetVirtualNode(childID, 1);
            if (joinID == Guid.Empty)
            {
                int newInCount = m_ProcDef.GraphElement[childID].InCount + 1;
                // Tests the input count the child would have after this link. For example, with an
                // input limit of "1" and InCount 1, the new count 2 exceeds the limit, so a join
                // is inserted.
                if (this.IsInsertVirtualNode(childID, newInCount, 0))
                {
                    joinID = InsertJoinNode(childID);
                    if (joinID != Guid.Empty)
                    {
                        CreateLinkLine(parentID, joinID);
                    }
                }
                else
                {
                    CreateLinkLine(parentID, childID);
                }
            }
            else
            {
                CreateLinkLine(parentID, joinID);
            }
        }

        /// <summary>
        /// 创建多个下一步节点的连线
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="curNextSteps"></param>
        private void CreateMultiNextSteps(Guid parentID, List<Guid> curNextSteps)
        {
            // Reconciles the parent's current links with the wanted targets. curNextSteps is the
            // caller's list and is trimmed in place.
            if (curNextSteps.Count == 0)
            {
                DelAllNextSteps(parentID);
                return;
            }
            Dictionary<Guid, Guid> delSteps = GetNextStepsByRelation(parentID);
            // Walks backward so that removing the current item does not shift items still to be
            // visited. Targets already linked are dropped from both sides, leaving only lines to
            // delete and targets to link.
            for (int i = curNextSteps.Count - 1; i >= 0; i--)
            {
                if (delSteps.ContainsKey(curNextSteps[i]))
                {
                    delSteps.Remove(curNextSteps[i]);
                    curNextSteps.Remove(curNextSteps[i]);//移除多余元素
                }
            }
            // The line deleted is the one leaving the parent, including when the target sat behind
            // a virtual node.
            foreach (Guid guid in delSteps.Values)
            {
                DelLinkLine(guid);
            }
            foreach (Guid childID in curNextSteps)
            {
                CreateOneNextStep(parentID, childID);
            }
        }

        /// <summary>
        /// 判断是否是需要插入分支以及聚合节点
        /// </summary>
        /// <param name="nodeID"></param>
        /// <param name="nCount"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private bool IsInsertVirtualNode(Guid nodeID, int nCount, int mode)
        {
            //判断是否是需要插入分支或者聚合节点
            Shape lbs = m_ProcDef.GraphElement[nodeID] as Shape;
            // Unlike IsAdjust, this compares a prospective count with the limit using strict
            // greater-than. A non-shape id reports true, while a missing configuration row or an
            // "n" cell reports false.
            if (lbs == null)
            {
                return true;
            }
            int shapeStyle = lbs.DrawStyle;
            if (shapeStyle >= m_ProcDef.WfConfig.NodeConfig.GetLength(0))
            {
                return false;
            }
            if (m_ProcDef.WfConfig.NodeConfig[shapeStyle, mode] == "n")
            {
                return false;
            }

            if (nCount > Convert.ToInt32(m_ProcDef.WfConfig.NodeConfig[shapeStyle, mode]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws a new line between two shapes. Its begin joins sID's port 1 and its end joins
        /// eID's port 0, the line's InCount and OutCount are set to 1, and the shapes' degrees are
        /// increased. Non-shape ids produce nothing, and no WorkFlowChanged is raised.
        /// </summary>
        private void CreateLinkLine(Guid sID, Guid eID)
        {
            //建立一条连线
            Shape startShape = m_ProcDef.GraphElement[sID] as Shape;
            if (startShape == null)
            {
                return;
            }
            Shape endShape = m_ProcDef.GraphElement[eID] as Shape;
            if (endShape == null)
            {
                return;
            }
            // The line runs from entry 5 of the source shape's EndPoints to entry 1 of the
            // target's.
            Point sp = startShape.EndPoints[5];
            Point ep = endShape.EndPoints[1];
            Guid newGuid = CreateLine(-1, sp, ep);
            //修改新线条的输入输出度，线条的输入度输出度都是一度
            m_ProcDef.GraphElement[newGuid].InCount = 1;
            m_ProcDef.GraphElement[newGuid].OutCount = 1;
            //源图元的输出度加一，目标图元的输入度加一
            startShape.OutCount++;
            endShape.InCount++;

            Relation relation = new Relation();
            relation.Add(new Joint(newGuid, 0, 0, sID, 1, 1));
            relation.Add(new Joint(newGuid, 1, 1, eID, 0, 0));

            // The id is new, so the Add branch is the one normally taken.
            if (m_ProcDef.GraphRelation.ContainsKey(newGuid))
            {
                m_ProcDef.GraphRelation[newGuid] = relation;
            }
            else
            {
                m_ProcDef.GraphRelation.Add(newGuid, relation);
            }

        }

        /// <summary>
        /// Removes at most one line running from sID to eID, stopping at the first match.
        /// Non-critical exceptions are printed instead of propagated.
        /// </summary>
        private void DelLinkLine(Guid sID, Guid eID)
        {
            try
            {
                List<Guid> delLineList = new List<Guid>();
                foreach (Guid guid in m_ProcDef.GraphRelation.Keys)
                {
                    Guid[] arrGuid = m_ProcDef.GraphRelation[guid].GetLineJoints(guid);//获取线段的两个端点的guid
                    if (arrGuid[0] == sID && arrGuid[1] == eID)
                    {
                        delLineList.Add(guid);
                        break;
                    }
                }
                foreach (Guid guid in delLineList)
                {
                    DelLinkLine(guid);
                }
            }
            catch (Exception ex)
            {
                // Exceptions that ExceptionHandler.IsCritical classifies as critical are rethrown
                // unchanged.
                if (ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                ExceptionHandler.PrintException(ex,false);
            }
        }

        /// <summary>
        /// Detaches and removes a line. Its source's OutCount and target's InCount each drop by
        /// one, its relation is removed and the element is deleted. WorkFlowChanged fires only if
        /// the element existed.
        /// </summary>
        private void DelLinkLine(Guid lineID)
        {
            if (m_ProcDef.GraphRelation.ContainsKey(lineID))
            {
                Guid[] arrGuid = m_ProcDef.GraphRelation[lineID].GetLineJoints(lineID);
                if (arrGuid[0] != Guid.Empty)
                {
                    m_ProcDef.GraphElement[arrGuid[0]].OutCount -= 1;
                }
                if (arrGuid[1] != Guid.Empty)
                {
                    m_ProcDef.GraphElement[arrGuid[1]].InCount -= 1;
                }
                m_ProcDef.GraphRelation.Remove(lineID);
            }

            if (m_ProcDef.GraphElement.ContainsKey(lineID))
            {
                m_ProcDef.GraphElement.Remove(lineID);
                OnWorkFlowChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 调整新线条的坐标
        /// </summary>
        /// <param name="guid"></param>
        private void AdjustNewLineCoordinate(Guid guid)
        {
            //判断是否为线段图元
            Line lbs = m_ProcDef.GraphElement[guid] as Line;
            // Snaps a freshly created line's begin onto the first shape that contains it and has
            // outgoing room. The line is moved so its begin sits on that shape's nearest connect
            // point. Only the begin end is considered.
            if (lbs == null)
            {
                return;
            }
            //1.轮询非线型图元，判断起始端点在图元范围之内的时候进行坐标调整
            //conDef表示连接关系
            Relation conDef = new Relation();
            foreach (BaseShape element in m_ProcDef.GraphElement.Values)
            {
                Shape bs = element as Shape;
                //如果不是线型图则bs不为null
                if (bs != null)
                {
                    Rectangle rect = bs.ShapeRectBounds;
                    Point dr = lbs.BeginPoint;
                    //如果图元范围包含线段起点，并且可以调整
                    if (rect.Contains(dr) && IsAdjust(bs, 1))
                    {
                        //求图型的端口索引
                        int pointMod = bs.NearConnectPoint(dr);
                        //把线段的初始坐标与端口的坐标成为一致
                        lbs.Offset(dr, bs.ConnectPoints[pointMod]);
                        //线段的输入度置一
                        lbs.InCount = 1;
                        //图元的输出度加一
                        bs.OutCount += 1;
                        //添加关联关系
                        conDef.Add(new Joint(guid, 0, 0, element.NodeID, 1, 1));
                        //最后是面向GraphRelation添加关联关系的
                        m_ProcDef.GraphRelation.Add(guid, conDef);
                        // Stops after the first match. The new line has no relation entry yet, so
                        // Add cannot collide.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 调整起始点为自由点的线
        /// </summary>
        /// <param name="lbs"></param>
        /// <param name="guid"></param>
        private bool AdjustLineFreeBeginPoint(Line lbs, Guid guid, ref Relation relation,
            bool isCreateCondition, OffsetMode om)
        {
            // Tries to join a line's free begin to a shape under it and returns whether a joint
            // was made. The shape already at the line's end is skipped, so a line cannot start and
            // end on the same shape. The first shape that contains the begin and has outgoing room
            // wins: the line is moved to its nearest connect point and the joint is added to the
            // caller's relation.
            Point p1, p2;

            //加载连接关联
            Guid switchGuid = Guid.Empty;
            Joint jn = relation.Find(guid, ConnectPoint.EndPoint);
            if (jn != default(Joint))
            {
                switchGuid = jn.ShapeID;
            }

            //point位置枚举
            int pointMod = -1;
            //找到起始位置对应的图元
            foreach (Guid shapeID in m_ProcDef.GraphElement.Keys)
            {
                Shape shape = m_ProcDef.GraphElement[shapeID] as Shape;
                if (shape != null && switchGuid != shapeID)
                {
                    //图元的方块区域
                    Rectangle rect = shape.ShapeRectBounds;
                    //判断位置方块是否包含某个特定的点
                    if (rect.Contains(lbs.BeginPoint) && IsAdjust(shape, 1))
                    {
                        pointMod = shape.NearConnectPoint(lbs.BeginPoint);
                        p1 = lbs.BeginPoint;
                        p2 = shape.ConnectPoints[pointMod];
                        lbs.InCount = 1;
                        shape.OutCount += 1;
                        relation.Add(new Joint(guid, 0, 0, shapeID, 1, pointMod));
                        lbs.Offset(p1, p2, om);
                        if (isCreateCondition && switchGuid != Guid.Empty)
                        {
                            // If the line already reaches a target, the new source's set of next
                            // steps has changed, so that source is reported.
                            Guid[] arrID = new Guid[] { shapeID };
                            OnCreateNextSteps(arrID, OpSource.MoveLine);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of AdjustLineFreeBeginPoint for the end. It skips the shape at the line's begin,
        /// requires incoming room, and reports the line's source when there is one.
        /// </summary>
        private bool AdjustLineFreeEndPoint(Line lbs, Guid guid, ref Relation relation,
            bool isCreateCondition, OffsetMode om)
        {
            Point p1, p2;
            Guid inSwitchGuid = Guid.Empty;
            Joint jn = relation.Find(guid, ConnectPoint.BeginPoint);
            if (jn != default(Joint))
            {
                inSwitchGuid = jn.ShapeID;
            }
            int endIndex = -1;
            foreach (Guid shapeID in m_ProcDef.GraphElement.Keys)
            {
                Shape shape = m_ProcDef.GraphElement[shapeID] as Shape;
                if (shape != null && inSwitchGuid != shapeID)
                {
                    Rectangle rect = shape.ShapeRectBounds;
                    if (rect.Contains(lbs.EndPoint) && IsAdjust(shape, 0))
                    {
                        endIndex = shape.NearConnectPoint(lbs.EndPoint);
                        p1 = lbs.EndPoint;
                        p2 = shape.ConnectPoints[endIndex];
                        lbs.OutCount = 1;
                        shape.InCount = shape.InCount + 1;
                        relation.Add(new Joint(guid, 1, 1, shapeID, 0, endIndex));
                        lbs.Offset(p1, p2, om);
                        if (isCreateCondition && inSwitchGuid != Guid.Empty)
                        {
                            Guid[] arrID = new Guid[] { inSwitchGuid };
                            OnCreateNextSteps(arrID, OpSource.MoveLine);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Re-evaluates a joined begin after a drag. Shapes containing the begin, other than the
        /// line's target, are scanned in GraphElement order. Landing on the current source only
        /// re-snaps to the nearest connect point and updates the joint, with no event. Otherwise
        /// the first shape with outgoing room and no restriction takes over the joint, and if none
        /// qualifies, the begin is detached.
        /// </summary>
        private void AdjustLineFixBeginPoint(Line lbs, Guid guid, ref Relation relation,
            bool isCreateCondition, OffsetMode om)
        {
            BaseShape endGraphElement = null;
            Point p1 = Point.Empty;
            Point p2 = Point.Empty;

            Guid[] arrGuid = relation.GetLineJoints(guid);
            int index = relation.FindIndex(guid, ConnectPoint.BeginPoint);
            bool result = false;
            int beginIndex = -1;
            foreach (Guid shapeID in m_ProcDef.GraphElement.Keys)
            {
                endGraphElement = m_ProcDef.GraphElement[shapeID] as Shape;
                if (endGraphElement != null)
                {
                    Rectangle rect = endGraphElement.ShapeRectBounds;
                    if (rect.Contains(lbs.BeginPoint) && (endGraphElement.NodeID != arrGuid[1]))
                    {
                        beginIndex = endGraphElement.NearConnectPoint(lbs.BeginPoint);
                        if (shapeID == arrGuid[0])
                        {
                            p1 = lbs.BeginPoint;
                            p2 = endGraphElement.ConnectPoints[beginIndex];
                            lbs.Offset(p1, p2, om);
                            relation[index].ShapePoint = beginIndex;
                            return;
                        }
                        if (IsAdjust(endGraphElement, 1) && CheckResponseRestriction(shapeID, arrGuid[1]))
                        {
                            p1 = lbs.BeginPoint;
                            p2 = endGraphElement.ConnectPoints[beginIndex];
                            result = true;
                            break;
                        }
                    }
                }
            }
            Guid conShape1;
            Guid conShape2;
            // Moving the joint transfers one outgoing degree from the old source to the new one
            // and rewrites the joint's shape and point.
            if (result)
            {
                lbs.Offset(p1, p2, om);
                conShape1 = relation[index].ShapeID;
                conShape2 = endGraphElement.NodeID;
                lbs.InCount = 1;
                m_ProcDef.GraphElement[conShape1].OutCount -= 1;
                endGraphElement.OutCount += 1;
                relation[index].ShapeID = conShape2;
                relation[index].ShapePoint = beginIndex;
            }
            else
            {
                // Detaching clears the line's InCount, lowers the old source's OutCount and drops
                // the joint.
                conShape1 = relation[index].ShapeID;
                conShape2 = Guid.Empty;
                lbs.InCount = 0;
                m_ProcDef.GraphElement[conShape1].OutCount -= 1;
                relation.RemoveAt(index);
            }
            // Handlers get the old source in slot 0 and the new source in slot 1, or Guid.Empty
            // after a detach, since both nodes' next steps changed.
            if (isCreateCondition)
            {
                Guid[] a = new Guid[2];
                a[0] = conShape1;
                a[1] = conShape2;
                OnCreateNextSteps(a, OpSource.MoveLine);
            }
        }

        /// <summary>
        /// Mirror of AdjustLineFixBeginPoint for a joined end. Candidates exclude the line's source
        /// and need incoming room and no restriction from that source. Moving or dropping the joint
        /// shifts one InCount.
        /// </summary>
        private void AdjustLineFixEndPoint(Line lbs, Guid guid, ref Relation relation,
            bool isCreateCondition, OffsetMode om)
        {
            BaseShape beginGraphElement = null;
            Point p1 = Point.Empty;
            Point p2 = Point.Empty;

            Guid[] arrGuid = relation.GetLineJoints(guid);
            int index = relation.FindIndex(guid, ConnectPoint.EndPoint);
            bool result = false;
            int beginIndex = -1;
            foreach (Guid shapeID in m_ProcDef.GraphElement.Keys)
            {
                beginGraphElement = m_ProcDef.GraphElement[shapeID] as Shape;
                if (beginGraphElement != null)
                {
                    Rectangle rect = beginGraphElement.ShapeRectBounds;
                    if (rect.Contains(lbs.EndPoint) && (beginGraphElement.NodeID != arrGuid[0]))
                    {
                        beginIndex = beginGraphElement.NearConnectPoint(lbs.EndPoint);
                        if (shapeID == arrGuid[1])
                        {
                            p1 = lbs.EndPoint;
                            p2 = beginGraphElement.ConnectPoints[beginIndex];
                            lbs.Offset(p1, p2, om);
                            relation[index].ShapePoint = beginIndex;
                            return;
                        }
                        if (IsAdjust(beginGraphElement, 0) && CheckResponseRestriction(arrGuid[0], shapeID))
                        {
                            p1 = lbs.EndPoint;
                            p2 = beginGraphElement.ConnectPoints[beginIndex];
                            result = true;
                            break;
                        }
                    }
                }
            }
            if (result)
            {
                lbs.Offset(p1, p2, om);
                Guid conShape1 = relation[index].ShapeID;
                Guid conShape2 = beginGraphElement.NodeID;
                lbs.OutCount = 1;
                m_ProcDef.GraphElement[conShape1].InCount -= 1;
                beginGraphElement.InCount += 1;
                relation[index].ShapeID = conShape2;
                relation[index].ShapePoint = beginIndex;
            }
            else
            {
                Guid conShape1 = relation[index].ShapeID;
                lbs.OutCount = 0;
                m_ProcDef.GraphElement[conShape1].InCount -= 1;
                relation.RemoveAt(index);
            }
            // Only the line's source is reported, as it is the node whose next steps depend on the
            // line's target.
            if (isCreateCondition && arrGuid[0] != Guid.Empty)
            {
                Guid[] a = new Guid[1];
                a[0] = arrGuid[0];
                OnCreateNextSteps(a, OpSource.MoveLine);
            }
        }

        /// <summary>
        /// 获取排序后的Shape列表
        /// </summary>
        /// <param name="listAlignShapes"></param>
        /// <param name="orientation"></param>
        /// <returns></returns>
        private List<Guid> GetSortedShapeList(List<Guid> listAlignShapes, int orientation)
        {
            // Orders shapes along the axis by center X (orientation 0) or center Y, using
            // OrderPair's own ordering. Lines are dropped, and ids are stored in the pairs as
            // strings and parsed back afterwards.
            List<OrderPair> tmpList = new List<OrderPair>();
            foreach (Guid guid in listAlignShapes)
            {
                if (m_ProcDef.GraphElement[guid].Stepstyle != ShapeStyle.Line)
                {
                    if (orientation == 0)
                    {
                        tmpList.Add(new OrderPair(guid.ToString(), m_ProcDef.GraphElement[guid].Center.X));
                    }
                    else
                    {
                        tmpList.Add(new OrderPair(guid.ToString(), m_ProcDef.GraphElement[guid].Center.Y));
                    }
                }
            }
            if (tmpList.Count == 0)
            {
                return new List<Guid>();
            }

            tmpList.Sort();
            List<Guid> destGuids = new List<Guid>();
            foreach (OrderPair op in tmpList)
            {
                destGuids.Add(new Guid(op.Key));
            }
            return destGuids;
        }
        #endregion
    }
}

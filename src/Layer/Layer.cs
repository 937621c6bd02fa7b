/*
 * Hosts a workflow diagram editor as a WinForms user control. The drawing surface panel3 sits
 * inside the scrolling panel2, with rulers on two sides, a right-click menu and a history list
 * that slides up from the bottom. Mouse-down on panel3 sets a group of flags and points.
 * Mouse-move reads them to draw temporary clones over a cached bitmap. Mouse-up commits the
 * gesture and resets every flag. The diagram lives in the ProcessDefinition `pd`; `wfm` performs
 * edits and reports back through events that update the selection list `m_MultiSelShapeList`,
 * repaint regions and tell the host through SelectedShapeChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace Layer
{
    [Serializable]
    [ComVisible(true)]
    [ToolboxBitmap("Layer.jpg")]
    public partial class Layer : UserControl, IMessageFilter
    {
        /// <summary>
        /// Message ids for erase-background and kill-focus. PreFilterMessage returns true for both,
        /// and a message filter that returns true marks the message as handled.
        /// </summary>
        private const int WM_ERASEBKGND = 0x0014;
        private const int WM_KILLFOCUS = 0x0008;

        /// <summary>
        /// selObj is a single node or shape, an object[] when several are selected, the DrawCanvas
        /// when the canvas itself is the subject, or null when nothing is selected. msg carries the
        /// element's or canvas's Name, and is empty for null and for arrays (see NotifyParentObj).
        /// </summary>
        public delegate void SelectedShapeChangedEventHandler(object sender, object selObj, string msg);
        public event SelectedShapeChangedEventHandler SelectedShapeChanged;

        /// <summary>
        /// The null check lets the control raise the event safely when no host has subscribed. The
        /// sender is always this control, even when a history window relays the selection.
        /// </summary>
        protected void OnSelectedShapeChanged(object selObj, string msg)
        {
            if (SelectedShapeChanged != null)
            {
                SelectedShapeChanged(this, selObj, msg);
            }
        }

        /// <summary>
        /// Raised after a flow is opened, loaded from the database or imported from Visio. Also
        /// raised whenever the manager reports a change through wfm_WorkFlowChanged.
        /// </summary>
        public event WorkFlowChangedEventHandler WorkFlowChanged;

        protected void OnWorkFlowChanged(EventArgs e)
        {
            if (WorkFlowChanged != null)
            {
                WorkFlowChanged(this, e);
            }
        }

        /// <summary>
        /// Business id of the flow. The ywID setter copies it into pd, and HistoryGrid_Click passes
        /// it as text to pd.GetAllVersion.
        /// </summary>
        Guid m_ywID;
        string m_ywVer;
        string m_Operator;
        /// <summary>
        /// Kept only for the host through the TestBatchNo property. Nothing else in this control
        /// reads it.
        /// </summary>
        Guid m_TestBatchNo;     //测试批次

        /// <summary>
        /// wfm performs edits on the diagram, and fcm creates follow-on steps from relations. The
        /// constructor gives both the same ProcessDefinition `pd`, so they always see the same
        /// model.
        /// </summary>
        WorkFlowManager wfm;
        FlowConditionManager fcm;
        WorkFlowDefinition.ProcessDefinition pd;

        /// <summary>
        /// Clones of the dragged elements, keyed by the original element's Guid. They are rebuilt
        /// on every mouse-move frame, painted by RefreshTempChart, and committed on mouse-up by
        /// MoveShape or wfm.PasteShape. wfm.CreateTempShape and CreateTempLine can replace the
        /// whole dictionary.
        /// </summary>
        private Dictionary<Guid, WorkFlowDefinition.BaseShape> m_TmpShapeTable;

        /// <summary>
        /// Current selection, in click order. Order matters: the first entry is the one edited by
        /// "ComponetSetting" and moved by MoveSingleShape. FindShape and GetMouseLocation test
        /// selected ids before all others.
        /// </summary>
        private List<Guid> m_MultiSelShapeList;
        /// <summary>
        /// Selection as it was at mouse-down, plus the element just clicked. MoveShape and
        /// SelShapeByRect invalidate these ids so the old positions get repainted. It is reset to
        /// an empty array on every mouse-up.
        /// </summary>
        private Guid[] m_PreSelGuids;

        List<Guid> m_CopyShapeList;

        /// <summary>
        /// Holds the canvas size, scale, back colour and free-send set. Every screen/real
        /// coordinate conversion in this control goes through its PointToReal, PointToScale and
        /// RectangleToScale methods.
        /// </summary>
        private DrawCanvas m_DrawCanvas;    //画布属性
        private bool m_CanMove;
        /// <summary>
        /// -1 means no drag is in progress. Otherwise it holds ShapeMoveType.Move or
        /// ShapeMoveType.Copy as an int, set by SetMoveShapes on the first drag frame. Mouse-up
        /// uses it to choose between committing a move and pasting copies.
        /// </summary>
        private int m_MoveType;             //为0时表示移动，为1时表示复制。
        /// <summary>
        /// Part of the element the mouse went down on: begin point, end point, a point on a line,
        /// or the body. It decides whether a single line is reshaped or moved, and which sensitive
        /// rectangle is computed.
        /// </summary>
        private WorkFlowDefinition.CursorLocation m_CL;
        /// <summary>
        /// m_SrcPoint is the panel3 client point at mouse-down. m_DstPoint is the current mouse
        /// point after clamping to the canvas. Both are passed to MoveSingleShape when the move is
        /// committed.
        /// </summary>
        private Point m_SrcPoint;
        private Point m_DstPoint;
        /// <summary>
        /// Set when exactly one element is being dragged or repositioned. It makes MoveShape(Keys,
        /// bool) call MoveSingleShape instead of MoveMultiShape. Cleared on every mouse-up.
        /// </summary>
        private bool m_MoveSingle;          //是否移动单一的对象 1个shape或Line
        /// <summary>
        /// -1 means select/move mode. Any other value makes the next mouse-up create a shape of
        /// type m_DrawStyle - 1 at the release point; the value is then reset to -1.
        /// </summary>
        private int m_DrawStyle;            //绘画图形标识
        /// <summary>
        /// Bounds of the dragged selection plus its dangling lines. m_IsUpdateRectangle makes sure
        /// this is computed once per drag, on the first frame, rather than on every move.
        /// </summary>
        private Rectangle m_MoveRectangle;
        private bool m_IsUpdateRectangle;
        /// <summary>
        /// Rubber-band rectangle in real (unscaled canvas) coordinates. SelShapeByRect uses it on
        /// mouse-up, and it is then reset to Empty.
        /// </summary>
        private Rectangle m_SelRectangle;   //画布坐标
        private Rectangle m_ScrRectangle;
        /// <summary>
        /// Both are set on the first drag frame and read as "not started" while Empty. They are
        /// cleared only after a move is committed.
        /// </summary>
        private Rectangle m_orgMove;    // 移动前的区域
        private Point m_BeginMoveMouse;  // 开始移动时的位置
        /// <summary>
        /// m_CanMultiSelect is armed by mouse-down on empty space. m_IsMultiSelect becomes true
        /// once a band has actually been drawn, so mouse-up selects by rectangle instead of by
        /// point.
        /// </summary>
        private bool m_CanMultiSelect;
        private bool m_IsMultiSelect;
        /// <summary>
        /// An 8x8 square around the connect point where a dragged line end or shape would attach.
        /// It is in real coordinates and drawn in red by RefreshTempChart; it is Empty when nothing
        /// would attach.
        /// </summary>
        private Rectangle m_SenRectangle;
        /// <summary>
        /// Element under the cursor at mouse-down, found by FindShape. Guid.Empty means the press
        /// was on empty canvas.
        /// </summary>
        private Guid m_ClickGuid;
        /// <summary>
        /// Default cursors until Layer_Load replaces them with the DRAGMOVE and DRAGCOPY resources.
        /// m_MoveCur is shown while a shape type is armed for creation.
        /// </summary>
        private Cursor m_MoveCur;
        private Cursor m_CopyCur;

        /// <summary>
        /// Snapshot of the chart taken before a drag or rubber band. Each mouse-move frame copies
        /// it and draws only the temporary overlay, instead of redrawing the model. Disposed and
        /// nulled on every mouse-up.
        /// </summary>
        private Bitmap m_OrgBitmap;
        /// <summary>
        /// Baselines for IsChanged: pd.GetIdCode() and m_DrawCanvas.GetHashCode(), captured after a
        /// database load, a database save or a submit.
        /// </summary>
        private int m_OldWfd;//流程文件旧的代码
        private int m_OldFdc;//画图类旧的代码
        /// <summary>
        /// Version list fetched once, on the first history click, and cached for the life of the
        /// control.
        /// </summary>
        private DataTable dt_AllVersion;
        /// <summary>
        /// History viewer, created lazily and recreated if it has been disposed (see LookHistory).
        /// </summary>
        private ShowHistory.ShowHistory m_showhistory;
        /// <summary>
        /// 历史版本
        /// </summary>
        private bool m_IsHistory;
        /// <summary>
        /// State for dragging a line's caption. It holds the line id, the screen point where the
        /// drag began, and the caption's starting top/left parsed from TextRectangle. m_MoveText is
        /// a temporary Label that follows the mouse and is disposed on release.
        /// </summary>
        private Guid m_MoveTextGuid;
        private bool m_IsMoveText;
        private Point m_MoveTextBeginPoint;//开始的位置
        private int m_MoveTextBTop;//开始的top
        private int m_MoveTextBLeft;//开始的left
        private System.Windows.Forms.Label m_MoveText;
        /// <summary>
        /// Progress bar shown over panel3 during Visio import. Its Value is driven by
        /// pd.onCurPosChange.
        /// </summary>
        private System.Windows.Forms.ProgressBar m_pbVisio;
        private bool isUndo;

        /// <summary>
        /// The order matters. InitializeComponent must create the rulers before DrawCanvas receives
        /// them, and pd must exist before wfm and fcm are handed it as ProcDef.
        /// </summary>
        public Layer()
        {
            InitializeComponent();

            m_MoveSingle = false;
            m_MoveType = -1;
            m_DrawStyle = -1;
            m_MoveCur = Cursors.Default;
            m_CopyCur = Cursors.Default;

            m_TmpShapeTable = new Dictionary<Guid, WorkFlowDefinition.BaseShape>();
            m_MultiSelShapeList = new List<Guid>();
            m_PreSelGuids = new Guid[] { };
            m_CopyShapeList = new List<Guid>();
            m_ClickGuid = Guid.Empty;

            m_orgMove = Rectangle.Empty;
            
            // The canvas keeps both rulers so it can convert between ruler units and points. The
            // three subscriptions route canvas property edits, component-setting edits and
            // free-send parent lookups back into this control.
            m_DrawCanvas = new DrawCanvas(this.rulerH, this.rulerV);
            m_DrawCanvas.PropertyValueChanged += new DrawCanvas.PropertyValueChangedEventHandler(Canvas_PropertyValueChanged);
            m_DrawCanvas.BeforeComponetSettingEdit += new DrawCanvas.ComponetSettingEditEventHandler(Canvas_BeforeComponetSettingEdit);
            m_DrawCanvas.FreeSet.GetNodeParent += new FreeSendSet.GetNodeParentHandle(FreeSet_GetNodeParent);

            // m_ywID and m_Operator still hold their defaults here (Guid.Empty and null). The ywID
            // and Operator setters push the real values into pd later.
            pd = new WorkFlowDefinition.ProcessDefinition(m_ywID, m_Operator);
            // GlobalVars is static, so this default service URL is shared by every Layer instance.
            // It is applied only while no URL has been set; the Url property overwrites it.
            if (WorkFlowDefinition.GlobalVars.m_FlowUrl == null) WorkFlowDefinition.GlobalVars.m_FlowUrl = global::Layer.Properties.Settings.Default.Layer_FlowService_FlowService;
            // pd raises these events while it loads, saves, opens, imports and reports progress.
            // The handlers below turn them into shape creation, canvas updates and progress-bar
            // moves.
            pd.RedrawShape += new WorkFlowDefinition.ProcessDefinition.RedrawShapeEventHandler(RedrawShape);
            pd.LoadShape += new WorkFlowDefinition.ProcessDefinition.LoadShapeEventHandler(pd_LoadShape);
            pd.TransitionListChanged += new WorkFlowDefinition.ProcessDefinition.TransitionListChangedEventHandler(pd_TransitionListChanged);
            pd.ChangeShapeLocation += new WorkFlowDefinition.ProcessDefinition.ChangeShapeLocationEventHandler(pd_ChangeShapeLocation);
            pd.WorkFlowSaving += new WorkFlowDefinition.ProcessDefinition.WorkFlowSavingEventHandler(pd_WorkFlowSaving);
            pd.WorkFlowOpened += new WorkFlowDefinition.ProcessDefinition.WorkFlowOpenedEventHandler(pd_WorkFlowOpened);
            pd.CreateNextFromVisio += new WorkFlowDefinition.ProcessDefinition.CreateNextFromVisioEventHandle(pd_CreateNextFromVisio);
            pd.onCurPosChange += new WorkFlowDefinition.ProcessDefinition.CurPosHandle(pd_onCurPosChange);

            // wfm converts points to ruler units through the canvas's PointToRuler delegate.
            wfm = new WorkFlowManager(new WorkFlowManager.PointToRulerHandler(m_DrawCanvas.PointToRuler));
            wfm.ProcDef = pd;
            // New shapes become the selection (wfm_CreateShape). Redraws add to the selection
            // (RedrawShape). Pastes replace it (wfm_RefreshCopyShape). Next-step requests go to
            // fcm (wfm_CreateCondition).
            wfm.CreateNewShape += new WorkFlowManager.CreateNewShapeEventHandler(wfm_CreateShape);
            wfm.RedrawShape += new WorkFlowManager.RedrawShapeEventHandler(RedrawShape);
            wfm.CopySelShape += new WorkFlowManager.CopySelShapeEventHandler(wfm_RefreshCopyShape);
            wfm.CreateNextSteps += new WorkFlowManager.CreateNextStepsEventHandler(wfm_CreateCondition);
            wfm.WorkFlowChanged += new WorkFlowChangedEventHandler(wfm_WorkFlowChanged);

            // fcm builds follow-on steps from relations on the same model. It is reached only
            // through wfm_CreateCondition and pd_CreateNextFromVisio.
            fcm = new FlowConditionManager();
            fcm.ProcDef = pd;
        }

        ~Layer()
        {
        }

        /// <summary>
        /// Write-only. The business components are handed straight to pd, which later supplies them
        /// to the property editors and the history viewer.
        /// </summary>
        public System.ComponentModel.ComponentCollection YwComponentCollection
        {
            set
            {
                pd.YwComponents = value;
            }
        }

        /// <summary>
        /// The setter mirrors the value into pd so later saves and submits are attributed to this
        /// operator.
        /// </summary>
        public string Operator
        {
            get
            {
                return m_Operator;
            }
            set
            {
                m_Operator = value;
                pd.Operator = m_Operator;
            }
        }

        public Guid ywID
        {
            get
            {
                return m_ywID;
            }
            set
            {
                m_ywID = value;
                pd.ywID = m_ywID;
            }
        }

        public string ywVer
        {
            get
            {
                return m_ywVer;
            }
            set
            {
                m_ywVer = value;
            }
        }

        public Guid TestBatchNo
        {
            get
            {
                return m_TestBatchNo;
            }
            set
            {
                m_TestBatchNo = value;
            }
        }

        /// <summary>
        /// Set by the host before the user clicks on the canvas to place a new shape.
        /// panel3_MouseUp consumes it and resets it to -1 after one placement.
        /// </summary>
        public int DrawStyle
        {
            get
            {
                return m_DrawStyle;
            }
            set
            {
                m_DrawStyle = value;
            }
        }

        /// <summary>
        /// The getter returns null, a single node or shape, or an object[] (see GetMultiSelShapes).
        /// The setter accepts the same forms and repaints both the old and the new selection.
        /// </summary>
        public object SelectedObject
        {
            get
            {
                return GetMultiSelShapes();
            }
            set
            {
                SetMultiSelShapes(value);
            }
        }

        /// <summary>
        /// For each element id, the node object is returned when one exists, otherwise the drawn
        /// element. The canvas is always appended last, so the array has one more entry than
        /// GraphElement.
        /// </summary>
        public object[] WorkFlowElements
        {
            get
            {
                List<object> elements = new List<object>();
                foreach (Guid id in pd.GraphElement.Keys)
                {
                    if (pd.GraphNode.ContainsKey(id))
                    {
                        elements.Add(pd.GraphNode[id]);
                    }
                    else
                    {
                        elements.Add(pd.GraphElement[id]);
                    }
                }
                elements.Add(m_DrawCanvas);
                return elements.ToArray();
            }
        }

        /// <summary>
        /// These setters write static GlobalVars fields, so they affect every Layer instance in the
        /// process, not just this one.
        /// </summary>
        public string Url
        {
            set
            {
                WorkFlowDefinition.GlobalVars.m_FlowUrl = value;
            }
        }

        public System.Net.IWebProxy WebProxy
        {
            set
            {
                WorkFlowDefinition.GlobalVars.m_FlowProxy = value;
            }
        }

        public string TestUrl
        {
            set
            {
                WorkFlowDefinition.GlobalVars.m_FlowTestUrl = value;
            }
        }

        /// <summary>
        /// Unlike the URLs above, this one is stored on this control's pd only.
        /// </summary>
        public string DbUrl
        {
            set
            {
                pd.ProgramUrl = value;
            }
        }

        /// <summary>
        /// Reports a change when either the model's id code or the canvas's hash code differs from
        /// the values captured at the last database load, database save or submit.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (m_OldWfd == pd.GetIdCode() && m_OldFdc == m_DrawCanvas.GetHashCode())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Disabling panel3 stops its mouse handlers from firing, so no editing by mouse is
        /// possible while this is set.
        /// </summary>
        public bool ReadOnly
        {
            set
            {
                this.panel3.Enabled = !value;
            }
        }

        private void Layer_Load(object sender, EventArgs e)
        {
            // 22 is the width of the corner panel panel1 and the thickness of each ruler. The
            // rulers start just past that corner.
            this.rulerH.Left = 22;
            this.rulerV.Top = 22;
            this.MouseWheel += new MouseEventHandler(PanelMouseWheel);
            // Both drag cursors are built from embedded resource bytes.
            System.IO.MemoryStream MS = new System.IO.MemoryStream(global::Layer.Properties.Resources.DRAGMOVE);
            m_MoveCur = new Cursor(MS);
            MS = new System.IO.MemoryStream(global::Layer.Properties.Resources.DRAGCOPY);
            m_CopyCur = new Cursor(MS);
            MS.Close();
            rulerV.MouseTrackingOn = true;
            rulerH.MouseTrackingOn = true;

            toolTip1.SetToolTip(panel3, "");
            toolTip1.Active = false;

            // Setting the combo text does not change the scale. AdjustDrawCanvas then sizes all
            // panels and rulers for the canvas's current Width, Height and Scale.
            this.ZoomComboBox.Text = "100%";
            AdjustDrawCanvas();

            // The progress bar is centred on panel3 using panel3's size at load time. It stays
            // hidden until ImportFromVisio shows it.
            m_pbVisio = new System.Windows.Forms.ProgressBar();
            m_pbVisio.Parent = this.panel3;
            m_pbVisio.Left = m_pbVisio.Parent.Width / 2 - m_pbVisio.Width / 2;
            m_pbVisio.Top = m_pbVisio.Parent.Height / 2 - m_pbVisio.Height / 2;
            // Minimum is 1 because import starts the bar at Value 1. Progress values outside
            // Minimum..Maximum would make ProgressBar throw.
            m_pbVisio.Minimum = 1;
            m_pbVisio.Visible = false;
        }

        private void Layer_SizeChanged(object sender, EventArgs e)
        {
            // Keeps panel2 filling the area right of and below its (22,22) origin whenever the
            // control is resized.
            this.panel2.Width = this.Width - this.panel2.Left;
            this.panel2.Height = this.Height - this.panel2.Top;
        }

        private void panel2_Scroll(object sender, ScrollEventArgs e)
        {
            //水平滚动条是ScrollOrientation=0
            //垂直滚动条是ScrollOrientation=1
            if (e.Type == ScrollEventType.SmallIncrement || e.Type == ScrollEventType.SmallDecrement || e.Type == ScrollEventType.LargeIncrement || e.Type == ScrollEventType.LargeDecrement || e.Type == ScrollEventType.ThumbPosition)
            {
                // The rulers move by the negative of the scroll delta so their marks stay over the
                // same canvas position. For example, a horizontal scroll from 0 to 30 moves
                // rulerH.Left from 22 to -8. ThumbTrack is not handled, so during a thumb drag the
                // rulers catch up only on ThumbPosition.
                if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                {
                    this.rulerH.Left = this.rulerH.Left - (e.NewValue - e.OldValue);
                }
                else
                {
                    this.rulerV.Top = this.rulerV.Top - (e.NewValue - e.OldValue);
                }
                // Pins the free-send icon to the top of the visible area.
                pictureBox1.Top = this.panel2.VerticalScroll.Value;
            }
        }

        private void panel3_Paint(object sender, PaintEventArgs e)
        {
            // Goes through RefreshFlowChart so the canvas scale transform is applied before
            // drawing.
            RefreshFlowChart(e.Graphics);
        }

        private void panel3_Click(object sender, EventArgs e)
        {
            // Re-raises the click as this control's own Click event, so the host sees clicks made
            // on the canvas.
            this.OnClick(e);
        }

        private void panel3_MouseDown(object sender, MouseEventArgs e)
        {
            // Snapshot of the selection before the press changes it. MoveShape and SelShapeByRect
            // later invalidate these ids.
            m_PreSelGuids = this.m_MultiSelShapeList.ToArray();

            if (e.Button == MouseButtons.Right)
            {
                // A right press only opens the menu. It never starts a move or a rubber band.
                ShowContextMenu(e.Location);
            }
            else
            {
                try
                {
                    // FindShape prefers already-selected elements, so pressing on a selected shape
                    // that overlaps another starts dragging the selected one.
                    m_ClickGuid = FindShape(e.Location);
                    if (m_ClickGuid != Guid.Empty)   //拖动
                    {
                        // Only a single press arms a drag. A double press on a shape leaves the
                        // move flags unset, and SelShapeByPoint ignores it too.
                        if (e.Clicks == 1)
                        {
                            m_CL = GetMouseLocation(e.Location);
                            m_CanMove = true;
                            m_MoveType = -1;
                            // m_IsUpdateRectangle forces the selection bounds to be recomputed on
                            // the first move frame.
                            m_IsUpdateRectangle = true;
                            m_IsMultiSelect = false;
                            // The clicked element is added to the snapshot even if it was not
                            // selected, so its original area is repainted after the move.
                            if (Array.IndexOf<Guid>(m_PreSelGuids, m_ClickGuid) < 0)
                            {
                                Array.Resize<Guid>(ref m_PreSelGuids, m_PreSelGuids.Length + 1);
                                m_PreSelGuids[m_PreSelGuids.Length - 1] = m_ClickGuid;
                            }
                            // The snapshot is drawn without the scale transform, at the canvas's
                            // real size. RefreshTempChart later stretches it to panel3's scaled
                            // size.
                            m_OrgBitmap = GenerateOriginalBitmap(this.m_DrawCanvas.Width, this.m_DrawCanvas.Height);
                        }
                    }
                    else  //多选
                    {
                        // A press on empty canvas arms the rubber band. It may also start a
                        // caption drag if the point lies inside a line's text rectangle.
                        m_CanMultiSelect = true;
                        m_IsMultiSelect = false;

                        MoveLineText(e.Location);
                    }
                }
                catch (Exception ex)
                {
                    // Critical exceptions are rethrown. Anything else is shown to the user, and
                    // the press still records m_SrcPoint below.
                    if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                    {
                        throw;
                    }
                    WorkFlowDefinition.ExceptionHandler.ShowExceptionDetail(ex);
                }
            }
            // Recorded for every button. Mouse-move uses it both to ignore a motionless press and
            // as the drag origin.
            m_SrcPoint = e.Location;

            // Forwards the press to this control's own MouseDown subscribers.
            this.OnMouseDown(e);
        }

        /// <summary>
        /// Last mouse position handled. Mouse-move ignores repeats of it so an unchanged position
        /// does not redraw the drag frame.
        /// </summary>
        Point _lastPoint = new Point();

        private void panel3_MouseMove(object sender, MouseEventArgs e)
        {
            // No motion since the press means no drag yet. Mouse-up will then treat the gesture as
            // a click.
            if (e.Location == m_SrcPoint)
            {
                return;
            }

            if (e.Location == _lastPoint)
            {
                return;
            }
            else if (_lastPoint != e.Location)
            {
                _lastPoint = e.Location;
            }

            // While a shape type is armed for placement, moving only shows the move cursor.
            // Placement happens on mouse-up.
            if (m_DrawStyle > -1)
            {
                this.Cursor = m_MoveCur;
            }
            else
            {
                try
                {
                    if (m_CanMove)
                    {
                        // The modifier keys are read on every frame, so pressing or releasing Ctrl
                        // mid-drag switches between copy and move.
                        SetMoveShapes(m_ClickGuid, ModifierKeys);
                        if (m_MultiSelShapeList.Count > 0)
                        {
                            // 当移动的对象是一个流程线并且鼠标的钩子是线上的一个点，则按照鼠标的移动方向移动。
                            if (IsMovePointOfLine(m_MultiSelShapeList, this.m_CL))
                            {
                                // Dragging a line's end or bend point only clamps the cursor to
                                // the canvas. Otherwise the whole selection rectangle is kept
                                // inside the canvas by adjusting the target point.
                                m_DstPoint = GetDstPointByPoint(e.Location);
                            }
                            else
                            {
                                if (m_IsUpdateRectangle)
                                {
                                    // The bounds include dangling lines that will travel with the
                                    // shapes. They are computed once per drag, because the model
                                    // does not change until mouse-up.
                                    m_MoveRectangle = GetMultiShapesBounds(this.pd.GraphElement, m_MultiSelShapeList.ToArray(), true);
                                    m_IsUpdateRectangle = false;
                                }
                                m_DstPoint = GetDstPointByRect(m_MoveRectangle, m_SrcPoint, e.Location);
                            }
                            // The clones are rebuilt from the unchanged model for each frame,
                            // using the total offset from the press point. Offsets therefore never
                            // accumulate between frames.
                            CreateMoveShapes(m_SrcPoint, m_DstPoint, ModifierKeys);
                            if (m_TmpShapeTable.Count > 0)
                            {
                                // Draws straight onto panel3 rather than invalidating, so the drag
                                // frame shows without waiting for a Paint.
                                Graphics G = this.panel3.CreateGraphics();
                                RefreshTempChart(G);
                                G.Dispose();
                                G = null;

                                Guid[] tempID = new Guid[m_TmpShapeTable.Count];
                                m_TmpShapeTable.Keys.CopyTo(tempID, 0);

                                // Bounds of the clones are used to scroll panel2 so the dragged
                                // shapes stay in view.
                                Rectangle rc = GetMultiShapesBounds(m_TmpShapeTable, m_MultiSelShapeList.ToArray(), false);

                                // The first drag frame records the starting bounds and cursor
                                // position. Later frames keep m_orgMove and update
                                // m_BeginMoveMouse.
                                if (m_orgMove == Rectangle.Empty)
                                {
                                    m_orgMove = rc;
                                }

                                if (m_BeginMoveMouse == Point.Empty)
                                {
                                    m_BeginMoveMouse = e.Location;
                                }

                                Console.Write(rc);
                                Console.Write(Environment.NewLine);
                                Console.Write("+++++++++++++++++++++++++" + Environment.NewLine);
                                AdjustScrollLocation(rc);
                                m_BeginMoveMouse = e.Location;

                                Point curPoint;
                                // The ruler crosshair follows the clicked element's clone. It
                                // falls back to the first clone when the clicked one was not
                                // cloned.
                                if (m_TmpShapeTable.ContainsKey(m_ClickGuid))
                                {
                                    curPoint = m_TmpShapeTable[m_ClickGuid].Location;
                                }
                                else if (m_TmpShapeTable.Count > 0)
                                {
                                    curPoint = m_TmpShapeTable[tempID[0]].Location;
                                }
                                else
                                {
                                    curPoint = rc.Location;
                                }
                                // Clone locations are in real coordinates. They are scaled to
                                // panel pixels before the rulers draw their marks.
                                Point rPt = this.m_DrawCanvas.PointToScale(curPoint);

                                rulerH.CoordinateLine(rPt);
                                rulerV.CoordinateLine(rPt);
                            }
                            m_CanMove = true;
                        }
                    }
                    else if (m_IsMoveText)
                    {
                        // The caption follows the mouse's screen delta. For example, a caption
                        // that starts at top 40, left 60 with the drag beginning at screen
                        // (500,300) sits at top 50, left 80 when the mouse reaches (520,310).
                        Point p = this.PointToScreen(e.Location);
                        this.m_MoveText.Top = this.m_MoveTextBTop - (m_MoveTextBeginPoint.Y - p.Y);
                        this.m_MoveText.Left = this.m_MoveTextBLeft - (m_MoveTextBeginPoint.X - p.X);
                        this.m_MoveText.Visible = true;

                    }
                    else if (m_CanMultiSelect)
                    {
                        // Control.MousePosition is in screen coordinates, which is what the Point
                        // overload of AdjustScrollLocation expects. The band is drawn from the
                        // press point to here.
                        this.Cursor = Cursors.Cross;
                        AdjustScrollLocation(Control.MousePosition);
                        DrawMultiSelRectangle(m_SrcPoint, e.Location);
                        m_IsMultiSelect = true;
                    }
                    else
                    {
                        // With no gesture armed, hovering only updates the cursor and tooltip for
                        // whatever lies under the mouse.
                        WorkFlowDefinition.CursorLocation myLoc = GetMouseLocation(e.Location);
                        Guid id = FindShape(e.Location);
                        ChangeCursor(id, myLoc);
                    }
                }
                catch (Exception ex)
                {
                    if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                    {
                        throw;
                    }
                    WorkFlowDefinition.ExceptionHandler.ShowExceptionDetail(ex);
                }
            }
            this.OnMouseMove(e);
        }

        private void panel3_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_DrawStyle == -1)
                {
                    // m_MoveType is set only once a drag frame has run. A press and release
                    // without motion falls through to the selection branches below.
                    if (m_MoveType != -1) //单击的是非空白点，是复制或移动。
                    {
                        // Nothing is committed when the selection has been emptied, for example by
                        // an event handler during the drag.
                        if (m_MultiSelShapeList != null && m_TmpShapeTable != null && m_MultiSelShapeList.Count > 0)
                        {
                            //当为移动时
                            if (m_MoveType == (int)WorkFlowDefinition.ShapeMoveType.Move)
                            {
                                // Applies the clones to the model with isSetLoc true. The drag
                                // origin state is then cleared so the next drag records fresh
                                // starting bounds.
                                MoveShape(ModifierKeys, true);
                                this.m_orgMove = Rectangle.Empty;
                                this.m_BeginMoveMouse = Point.Empty;
                            }
                            else if (m_MoveType == (int)WorkFlowDefinition.ShapeMoveType.Copy)
                            {
                                // A Ctrl-drag commits the clones as new elements at the drop
                                // location. The originals stay where they were.
                                wfm.PasteShape(m_TmpShapeTable, false);
                            }
                        }
                        m_CL = WorkFlowDefinition.CursorLocation.NoPoint;
                    }
                    else if (m_IsMultiSelect)  //没有移动，是多选。
                    {
                        // The band was drawn at least once, so selection is by the rectangle in
                        // real coordinates.
                        SelShapeByRect(m_SelRectangle);
                    }
                    else
                    {
                        // A plain click: select, toggle with Ctrl, or clear the selection when the
                        // click is on empty canvas.
                        SelShapeByPoint(e, ModifierKeys);
                    }
                }
                else //添加图形
                {
                    // The release point is converted to real coordinates, so a shape placed at
                    // scale 2 lands at half the panel pixel position.
                    Point point = m_DrawCanvas.PointToReal(e.Location);
                    wfm.CreateShape(m_DrawStyle - 1, point.X, point.Y);
                    this.Cursor = Cursors.Default;
                }
                // Every gesture flag is reset, whichever branch ran, so the next press starts from
                // a clean state.
                m_DrawStyle = -1;
                m_MoveType = -1;
                m_CanMove = false;
                m_MoveSingle = false;
                m_CanMultiSelect = false;
                m_IsMultiSelect = false;
                m_SelRectangle = Rectangle.Empty;
                m_ScrRectangle = Rectangle.Empty;
                // The snapshot belongs only to the finished gesture. It is disposed so the next
                // gesture captures the current drawing.
                if (m_OrgBitmap != null)
                {
                    m_OrgBitmap.Dispose();
                    m_OrgBitmap = null;
                }
                m_PreSelGuids = new Guid[] { };

                // Commits a caption drag. An undo snapshot is pushed first, then the label's panel
                // location becomes the line's TextLocation. The caption's old area is invalidated
                // before the temporary label is disposed.
                if (m_IsMoveText)
                {
                    pd.Push();
                    WorkFlowDefinition.Line line = (WorkFlowDefinition.Line)this.pd.GraphElement[m_MoveTextGuid];
                    line.TextLocation = this.m_MoveText.Location;
                    this.pd.GraphElement[m_MoveTextGuid] = line;
                    m_IsMoveText = false;
                    m_MoveText.Visible = false;
                    panel3.Invalidate(new Rectangle(new Point(this.m_MoveTextBLeft, this.m_MoveTextBTop), this.m_MoveText.Size));
                    this.m_MoveText.Dispose();
                    this.m_MoveText = null;
                }
            }
            catch (Exception ex)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.ShowExceptionDetail(ex);
            }
            finally
            {
                // In finally, so host MouseUp subscribers are notified even after a handled
                // exception.
                this.OnMouseUp(e);
            }
        }

        private void panel3_Resize(object sender, EventArgs e)
        {
            // Realigns both rulers with the top-left corner of the canvas after any resize of
            // panel3.
            this.rulerH.Left = 22;
            this.rulerV.Top = 22;
        }

        private void panel4_Paint(object sender, PaintEventArgs e)
        {
            // Draws two thick grey strokes, along the right and bottom margins of panel4, behind
            // the canvas.
            Pen pen = new Pen(Color.DimGray, 6);
            //系统绘制垂直轴
            e.Graphics.DrawLine(pen, panel4.Width - 20, 21, panel4.Width - 20, panel4.Height - 20);

            //系统绘制水平轴
            e.Graphics.DrawLine(pen, panel4.Width - 17, panel4.Height - 20, 22, panel4.Height - 20);
            pen.Dispose();
        }
        private void rulerV_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The designer gives each command item a Tag string. Items without a Tag (the spacing
            // sub-menus, history, Visio, the zoom combo) fall to default and are handled by their
            // own Click handlers.
            string menuTag = (string)e.ClickedItem.Tag;
            switch (menuTag)
            {
                case "Undo":
                    UndoOperate();
                    this.panel3.Invalidate();
                    break;
                case "Redo":
                    RedoOperate();
                    this.panel3.Invalidate();
                    break;
                case "Copy":
                    // The selected elements are put on the clipboard under the full type name of
                    // List<object>. Paste, Ctrl+V and ShowContextMenu look for that same format.
                    List<object> cpObjLst = new List<object>();
                    foreach (Guid id in m_MultiSelShapeList)
                    {
                        cpObjLst.Add(this.pd.GraphElement[id]);
                    }
                    Clipboard.SetDataObject(new DataObject(typeof(List<object>).FullName, cpObjLst));
                    break;
                case "Paste":
                    PasteShape(m_CopyShapeList, false);
                    break;
                case "Delete":
                    DelShape();
                    break;
                // Selects every element, lines included. The host is told about all of them and
                // the whole canvas is repainted.
                case "SelectAll":
                    m_MultiSelShapeList.Clear();
                    m_MultiSelShapeList.AddRange(pd.GraphElement.Keys);
                    NotifyParentObj(m_MultiSelShapeList.ToArray());
                    this.panel3.Invalidate();
                    break;
                // The "Horizontal" tag passes orientation 0 and "Vertical" passes 1 to
                // wfm.AlignCenterShapes.
                case "Horizontal":
                    AlignCenterShapes(m_MultiSelShapeList, 0);
                    break;
                case "Vertical":
                    AlignCenterShapes(m_MultiSelShapeList, 1);
                    break;
                // The "ZoomOut" tag enlarges the canvas by 200 in each dimension. "ZoomIn" shrinks
                // it to 90%. Neither changes the drawing scale.
                case "ZoomOut":
                    ZoomOutDrawCanvas();
                    break;
                case "ZoomIn":
                    ZoomInDrawCanvas();
                    break;
                case "Refresh":
                    this.panel3.Invalidate();
                    break;
                case "ComponetSetting":
                    // Only the first selected element is edited, and only when it is a real node
                    // (see EditComponetSetting).
                    if (this.m_MultiSelShapeList.Count > 0)
                    {
                        EditComponetSetting(m_MultiSelShapeList[0]);
                    }
                    break;
                default:
                    break;
            }
        }

        private void EditComponetSetting(Guid guid)
        {
            // Lines and other non-node elements have no component settings.
            if (!pd.GraphNode.ContainsKey(guid))
            {
                return;
            }
            WorkFlowDefinition.RealNode rNode = this.pd.GraphNode[guid] as WorkFlowDefinition.RealNode;
            // Free-send nodes and non-RealNode entries have no settings editor.
            if (rNode == null || rNode.StepType == WorkFlowDefinition.NodeType.FreeSend)
            {
                return;
            }
            WorkFlowDefinition.frmPropSet dialog = new WorkFlowDefinition.frmPropSet();
            // 与整个流程的控件属性编辑相同：宿主的每个业务控件一行，沿用步骤已有的设置
            string[][] items = WorkFlowDefinition.GlobalVars.GetYwCtrlItems(this.pd.YwComponents, WorkFlowDefinition.YwCtrlType.StepItem, this.pd.WfConfig.SelCtrls);
            // One row per business control of the host, merged with this node's existing settings.
            // The step label is the node's Text, or StepName when Text is empty.
            dialog.PropTable = new WorkFlowDefinition.CtrolProperty(WorkFlowDefinition.DatabaseManager.FixStepComponetSettingTable(items, rNode.PropSetting.PropTable,
                rNode.NodeID.ToString(), string.IsNullOrEmpty(rNode.Text) ? rNode.StepName : rNode.Text));
            dialog.StepType = rNode.StepType;
            // The node's settings are replaced only when the dialog returns OK. Cancelling leaves
            // them untouched.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                rNode.PropSetting = dialog.PropTable;
            }
        }

        private void ZoomComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string sText = (sender as ToolStripComboBox).SelectedItem.ToString();
            // The trailing "%" is cut off and the rest is divided by 100. For example, "125%"
            // becomes 125 / 100 = 1.25.
            float scale = Convert.ToSingle(sText.Substring(0, sText.Length - 1)) / 100;
            // Only a real change resizes the panels and repaints. Picking the current zoom again
            // does nothing here.
            if (m_DrawCanvas.Scale != scale)
            {
                m_DrawCanvas.Scale = scale;
                AdjustDrawCanvas();
                this.panel3.Invalidate();
            }
            // The combo lives inside the context menu, so the menu is closed explicitly once a
            // zoom is picked.
            this.contextMenuStrip1.Close();
        }

        private void HorizontalEquidistantMenuItem_Click(object sender, EventArgs e)
        {
            // Orientation 0 spaces the selection horizontally and 1 vertically. For the
            // inequidistant variants, mode 1 means increasing gaps and -1 decreasing.
            AlignEquidistantShapes(m_MultiSelShapeList, 0);
        }

        private void HorizontalIncreaseMenuItem_Click(object sender, EventArgs e)
        {
            AlignInequidistantShapes(m_MultiSelShapeList, 0, 1);
        }

        private void HorizontalDegressMenuItem_Click(object sender, EventArgs e)
        {
            AlignInequidistantShapes(m_MultiSelShapeList, 0, -1);
        }

        private void VerticalEquidistantMenuItem_Click(object sender, EventArgs e)
        {
            AlignEquidistantShapes(m_MultiSelShapeList, 1);
        }

        private void VerticalIncreaseMenuItem_Click(object sender, EventArgs e)
        {
            AlignInequidistantShapes(m_MultiSelShapeList, 1, 1);
        }

        private void VerticalDegressMenuItem_Click(object sender, EventArgs e)
        {
            AlignInequidistantShapes(m_MultiSelShapeList, 1, -1);
        }

        public void ClearWorkFlow()
        {
            // Clears the model, then seeds the default starting layout sized to the canvas. The
            // free-send set is emptied and its icon hidden, and the canvas is reported to the host
            // as the subject.
            pd.Clear();
            m_IsHistory = false;
            m_TmpShapeTable.Clear();
            m_MultiSelShapeList.Clear();
            m_ClickGuid = Guid.Empty;
            m_CanMove = false;
            InitializeWorkFlow();
            m_DrawCanvas.FreeSet.FreeNode = new WorkFlowDefinition.Node[0];
            pictureBox1.Visible = false;
            OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
            this.panel3.Invalidate();
        }

        public bool OpenWorkFlow()
        {
            // An empty version string is passed to LoadFromDb.
            return OpenWorkFlowFromDb("");
        }

        public bool OpenWorkFlowFromDb(string flowVer)
        {
            m_ClickGuid = Guid.Empty;
            try
            {
                // LoadFromDb's return value becomes the model baseline for IsChanged. The canvas
                // hash is read only after the load returns, so canvas changes applied while
                // opening are part of the baseline.
                m_OldWfd = pd.LoadFromDb(flowVer);
                m_IsHistory = false;
                m_OldFdc = m_DrawCanvas.GetHashCode();
                // An empty loaded flow is seeded with the default start layout so the canvas is
                // never blank after opening, and keeps no free-send set of the previous flow.
                if (pd.GraphElement.Count == 0)
                {
                    InitializeWorkFlow();
                    m_DrawCanvas.FreeSet.FreeNode = new WorkFlowDefinition.Node[0];
                    pictureBox1.Visible = false;
                }
                m_MultiSelShapeList.Clear();
                OnWorkFlowChanged(EventArgs.Empty);
                OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
                this.panel3.Invalidate();
                // Called after every successful open, whether the flow came from the database or a
                // file.
                WorkFlowDefinition.ProcessDefinition.InitSharpPad();
                return true;
            }
            catch (WorkFlowDefinition.WebServicesException we)
            {
                WorkFlowDefinition.ExceptionHandler.ShowException(we);
            }
            catch (System.Net.WebException ex)
            {
                WorkFlowDefinition.ExceptionHandler.PrintException(ex, true);
            }
            catch (Exception e)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(e))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.PrintException(e,false);
            }
            return false;
        }

        public bool OpenWorkFlow(string fName)
        {
            m_ClickGuid = Guid.Empty;
            try
            {
                string fileName = fName.Trim();

                // A blank name opens a file dialog. If the user cancels, nothing is loaded but the
                // method still returns true.
                if (fileName == string.Empty)
                {
                    openFileDialog1.DefaultExt = "xml";
                    openFileDialog1.Filter = "XML|*.xml|All files|*.*";
                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        fileName = openFileDialog1.FileName;
                    }
                }
                if (fileName != string.Empty)
                {
                    pd.LoadFromFile(fileName);
                    m_IsHistory = false;
                    // A file with no elements is seeded with the default layout. Unlike the
                    // database path, the free-send set is not cleared here.
                    if (pd.GraphElement.Count == 0)
                    {
                        InitializeWorkFlow();
                    }
                    m_MultiSelShapeList.Clear();
                    OnWorkFlowChanged(EventArgs.Empty);
                    OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
                    this.panel3.Invalidate();
                }
                WorkFlowDefinition.ProcessDefinition.InitSharpPad();
                return true;
            }
            catch (Exception ex)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.PrintException(ex,false);
            }
            return false;
        }

        public bool SubmitWorkFlow()
        {
            try
            {
                // Asks for confirmation first. Answering No skips publishing but still returns
                // true.
                DialogResult dr = MessageBox.Show("是否保存并发布流程。", "系统提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    m_MultiSelShapeList.Clear();
                    // CheckWorkFlow runs before Submit, so an invalid flow is never published. The
                    // baselines are refreshed only after a successful submit.
                    this.pd.CheckWorkFlow();
                    this.pd.Submit();
                    m_OldWfd = pd.GetIdCode();
                    m_OldFdc = m_DrawCanvas.GetHashCode();
                    MessageBox.Show("发布成功。", "系统提示", MessageBoxButtons.OK);
                }
                return true;
            }
            catch (WorkFlowDefinition.ProcessDefinitionException pde)
            {
                // A validation failure that names a node selects that node before the message is
                // shown, so the user can see which step failed.
                if (pde.NodeID != System.Guid.Empty)
                {
                    ClickShape(pde.NodeID, Keys.None);
                }
                WorkFlowDefinition.ExceptionHandler.ShowException(pde);
            }
            catch (WorkFlowDefinition.WebServicesException we)
            {
                WorkFlowDefinition.ExceptionHandler.ShowException(we);
            }
            catch (System.Net.WebException ex)
            {
                WorkFlowDefinition.ExceptionHandler.PrintException(ex, true);
            }
            catch (Exception ex)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.ShowExceptionDetail(ex);
            }
            return false;
        }

        public bool SaveWorkFlow()
        {
            try
            {
                // Only this database save refreshes the IsChanged baselines. Saving to a file does
                // not.
                pd.Save();
                m_OldWfd = pd.GetIdCode();
                m_OldFdc = m_DrawCanvas.GetHashCode();
                return true;
            }
            catch (WorkFlowDefinition.WebServicesException we)
            {
                WorkFlowDefinition.ExceptionHandler.ShowException(we);
            }
            catch (System.Net.WebException ex)
            {
                WorkFlowDefinition.ExceptionHandler.PrintException(ex, true);
            }
            catch (Exception ex)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.ShowExceptionDetail(ex);
            }
            return false;
        }

        public bool SaveWorkFlow(string fName)
        {
            try
            {
                string fileName = fName.Trim();

                // Same dialog and cancel rules as OpenWorkFlow(string): a cancelled dialog writes
                // nothing and returns true.
                if (fileName == string.Empty)
                {
                    saveFileDialog1.DefaultExt = "xml";
                    saveFileDialog1.Filter = "XML|*.xml|All files|*.*";
                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        fileName = saveFileDialog1.FileName;
                    }
                }
                if (fileName != string.Empty)
                {
                    pd.Save(fileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.ShowExceptionDetail(ex);
            }
            return false;
        }

        public void TestWorkFlow()
        {
            try
            {
                // The flow is validated before a test instance runs. F5 in ProcessCmdKey calls
                // this method.
                this.pd.CheckWorkFlow();
                WorkFlowTest.WorkFlowInstance wfi = new WorkFlowTest.WorkFlowInstance(this.pd);
                wfi.Run();
            }
            catch (WorkFlowDefinition.ProcessDefinitionException pde)
            {
                if (pde.NodeID != System.Guid.Empty)
                {
                    ClickShape(pde.NodeID, Keys.None);
                }
                WorkFlowDefinition.ExceptionHandler.ShowException(pde);
            }
            catch (WorkFlowDefinition.WebServicesException we)
            {
                WorkFlowDefinition.ExceptionHandler.ShowException(we);
            }
            catch (System.Net.WebException ex)
            {
                WorkFlowDefinition.ExceptionHandler.PrintException(ex, true);
            }
            catch (Exception ex)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.ShowExceptionDetail(ex);
            }
        }

        public void SaveAsPicture(string fileName)
        {
            string saveFileName = fileName.Trim();
            // A blank name asks for a file. A cancelled dialog leaves the name empty, and nothing
            // is drawn or written.
            if (saveFileName == string.Empty)
            {
                saveFileDialog1.DefaultExt = "xml";
                saveFileDialog1.Filter = "BMP|*.BMP|JPEG|*.JPG|GIF|*.GIF|All files|*.*";
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    saveFileName = saveFileDialog1.FileName;
                }
            }
            if (saveFileName == string.Empty)
            {
                return;
            }

            string ext = System.IO.Path.GetExtension(saveFileName);

            // Uses panel3's current pixel size but draws with no scale transform, so the model is
            // rendered at real coordinates.
            Bitmap bitmap = new Bitmap(panel3.Width, panel3.Height);
            Graphics graph = Graphics.FromImage(bitmap);
            graph.SmoothingMode = SmoothingMode.HighQuality;

            DrawFlowChart(graph);
            graph.Dispose();
            graph = null;
            // The format is chosen by extension, compared in lower case. Any extension other than
            // .bmp, .jpg or .gif writes no file.
            switch (ext.ToLower())
            {
                case ".bmp":
                    bitmap.Save(saveFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                    break;
                case ".jpg":
                    bitmap.Save(saveFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    break;
                case ".gif":
                    bitmap.Save(saveFileName, System.Drawing.Imaging.ImageFormat.Gif);
                    break;
                default:
                    break;
            }
            bitmap.Dispose();
            bitmap = null;
        }

        public void ImportFromVisio()
        {
            openFileDialog1.DefaultExt = "vdx";
            openFileDialog1.Filter = "Visio XML|*.vdx|All files|*.*";
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // 导入期间显示进度条
            m_pbVisio.Maximum = 100;
            // Starts the bar at 1, its Minimum. pd_onCurPosChange moves it while pd imports.
            m_pbVisio.Value = 1;
            m_pbVisio.Visible = true;
            m_pbVisio.BringToFront();
            m_pbVisio.Refresh();
            try
            {
                // After a successful import the drag and selection state is dropped, because the
                // old ids may no longer exist. Host subscribers are then told about the new flow
                // and canvas.
                pd.ImportFromVisio(openFileDialog1.FileName);
                m_TmpShapeTable.Clear();
                m_MultiSelShapeList.Clear();
                m_ClickGuid = Guid.Empty;
                OnWorkFlowChanged(EventArgs.Empty);
                OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
            }
            catch (Exception ex)
            {
                // On failure the bar is hidden before a critical exception is rethrown. Otherwise
                // the bar is hidden again after the catch and the canvas repainted.
                m_pbVisio.Visible = false;
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.ShowException(ex);
            }
            m_pbVisio.Visible = false;
            this.panel3.Invalidate();
        }

        public void ExportToVisio()
        {
            saveFileDialog1.DefaultExt = "vdx";
            saveFileDialog1.Filter = "Visio XML|*.vdx|All files|*.*";
            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            try
            {
                // Errors are shown to the user. Only critical exceptions escape to the caller.
                pd.ExportToVisio(saveFileDialog1.FileName);
            }
            catch (Exception ex)
            {
                if (WorkFlowDefinition.ExceptionHandler.IsCritical(ex))
                {
                    throw;
                }
                WorkFlowDefinition.ExceptionHandler.ShowException(ex);
            }
        }

        void pd_onCurPosChange(int cur)
        {
            // Called by pd during import. The value must stay within the bar's 1..100 range, since
            // ProgressBar throws for values outside it.
            this.m_pbVisio.Value = cur;
        }

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool PreFilterMessage(ref Message m)
        {
            // Returning true stops erase-background and kill-focus messages from being dispatched
            // while this filter is installed.
            if (m.Msg == WM_ERASEBKGND || m.Msg == WM_KILLFOCUS)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 组合键操作
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Runs before child controls see these keys. Returning true consumes a key. Ctrl+arrow
            // nudges the selection by one unit, and the other shortcuts repeat the context-menu
            // commands.
            if (keyData == (Keys.Right | Keys.Control))
            {
                MoveShape(Direction.Right);
                return true;
            }
            if (keyData == (Keys.Left | Keys.Control))
            {
                MoveShape(Direction.Left);
                return true;
            }
            if (keyData == (Keys.Up | Keys.Control))
            {
                MoveShape(Direction.Up);
                return true;
            }
            if (keyData == (Keys.Down | Keys.Control))
            {
                MoveShape(Direction.Down);
                return true;
            }
            if (keyData == (Keys.A | Keys.Control))
            {
                m_MultiSelShapeList.Clear();
                m_MultiSelShapeList.AddRange(pd.GraphElement.Keys);
                NotifyParentObj(m_MultiSelShapeList.ToArray());
                this.panel3.Invalidate();
                return true;
            }
            else if (keyData == (Keys.C | Keys.Control))
            {
                List<object> objLst = new List<object>();
                foreach (Guid id in m_MultiSelShapeList)
                {
                    objLst.Add(this.pd.GraphElement[id]);
                }
                Clipboard.SetDataObject(new DataObject(typeof(List<object>).FullName, objLst));
                return true;
            }
            else if (keyData == (Keys.V | Keys.Control))
            {
                IDataObject iData = Clipboard.GetDataObject();
                if (iData != null && iData.GetDataPresent(typeof(List<Object>)))
                {
                    List<object> objLst = (List<object>)iData.GetData(typeof(List<Object>));
                    // An undo snapshot is pushed before pasting. Each pasted clone is offset from
                    // (0,0) to (10,10), the same delta PasteShape uses, and keyed by its source
                    // element's NodeID.
                    pd.Push();
                    Point pBase = new Point(0, 0);
                    Point offset = new Point(10, 10);
                    Dictionary<Guid, WorkFlowDefinition.BaseShape> cppt = new Dictionary<Guid, WorkFlowDefinition.BaseShape>();
                    foreach (Object o in objLst)
                    {
                        if (o is WorkFlowDefinition.BaseShape)
                        {
                            WorkFlowDefinition.BaseShape bs = (o as WorkFlowDefinition.BaseShape).Clone();
                            bs.Offset(pBase, offset, WorkFlowDefinition.OffsetMode.Forward);
                            cppt.Add((o as WorkFlowDefinition.BaseShape).NodeID, bs);
                        }
                    }
                    if (cppt.Count > 0)
                    {
                        // Nothing is pasted when the clipboard list holds no BaseShape.
                        wfm.PasteShape(cppt, false);
                    }
                    cppt.Clear();
                    objLst.Clear();
                }
                return true;
            }
            else if (keyData == (Keys.Y | Keys.Control))
            {
                RedoOperate();
                this.panel3.Invalidate();
                return true;
            }
            else if (keyData == (Keys.Z | Keys.Control))
            {
                UndoOperate();
                // Undo and redo repaint the whole canvas, because any element may have changed.
                isUndo = true;
                this.panel3.Invalidate();
                return true;
            }
            else if (keyData == Keys.F5)
            {
                // F5 does not return true, so after testing the key still goes to the base class.
                TestWorkFlow();
            }
            else if (keyData == Keys.Delete)
            {
                DelShape();
                return true;
            }
             
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void SetMoveShapes(Guid cid, Keys key)
        {
            // Ctrl makes this a copy and adds the pressed element to the selection. Without Ctrl
            // it is a move: if the pressed element was not selected it becomes the only selection;
            // otherwise the whole multi-selection moves together.
            if (key == Keys.Control)
            {
                m_MoveType = (int)WorkFlowDefinition.ShapeMoveType.Copy;
                if (!m_MultiSelShapeList.Contains(cid))
                {
                    m_MultiSelShapeList.Add(cid);
                }
            }
            else
            {
                m_MoveType = (int)WorkFlowDefinition.ShapeMoveType.Move;
                if (!m_MultiSelShapeList.Contains(cid))
                {
                    m_MultiSelShapeList.Clear();
                    m_MultiSelShapeList.Add(cid);
                }
            }
        }

        /// <summary>
        /// 当鼠标超出分割面板的位置时，让分割面板自动移动进入视野
        /// </summary>
        /// <param name="rc">点应该是屏幕坐标的左上角</param>
        private void AdjustScrollLocation(Rectangle rc)
        {
            try
            {
                // The rectangle is treated as panel3 client coordinates and converted to panel2
                // client coordinates. If it lies entirely outside panel2's display area, no
                // scrolling is attempted.
                Rectangle shapeRect = this.panel3.RectangleToScreen(rc);
                Rectangle cr = this.panel2.RectangleToClient(shapeRect);
                // 上边超出上限应该退出
                if (cr.Top > this.panel2.DisplayRectangle.Height)
                {
                    return;
                }

                // 下边超出下限应该退出
                if (cr.Bottom < 0)
                {
                    return;
                }

                // 左边超出左限应该退出
                if (cr.Left > this.panel2.DisplayRectangle.Width)
                {
                    return;
                }

                // 右边超出右边应该退出
                if (cr.Right < 0)
                {
                    return;
                }


                // A rectangle within 10 pixels of a canvas edge snaps that scroll bar to its
                // minimum or maximum. Otherwise it scrolls by the overflow, as computed below.
                int hV = this.panel2.HorizontalScroll.Value;
                int vV = this.panel2.VerticalScroll.Value;
                int hNewV = hV;
                int vNewV = vV;
                bool bH = false;    // 判断是否计算过水平滚动条的数
                bool bV = false;    // 判断是否计算过垂直滚动条的数


                // 判断是否浮动到垂直边界了
                if (Math.Abs(rc.Left) < 10)
                {
                    hNewV = this.panel2.HorizontalScroll.Minimum;
                    bH = true;
                }
                if (Math.Abs(rc.Top) < 10)
                {
                    vNewV = this.panel2.VerticalScroll.Minimum;
                    bV = true;
                }
                if (Math.Abs(rc.Right - this.panel3.DisplayRectangle.Width) < 10)
                {
                    hNewV = this.panel2.HorizontalScroll.Maximum;
                    bH = true;
                }
                if (Math.Abs(rc.Bottom - this.panel3.DisplayRectangle.Height) < 10)
                {
                    vNewV = this.panel2.VerticalScroll.Maximum;
                    bV = true;
                }


                if (!bH)
                {
                    // 判断是否左边超出限制
                    if (cr.Left < 0)
                    {
                        // For example, a rectangle whose right edge is at 350 in a panel 337 wide
                        // scrolls 13 pixels further right. A left edge at -20 scrolls 20 pixels
                        // back. The result is clamped to the bar's range.
                        hNewV = this.panel2.HorizontalScroll.Value + cr.Left;
                    }

                    // 判断右边是否超限
                    if (cr.Right > this.panel2.ClientRectangle.Width)
                    {
                        hNewV = this.panel2.HorizontalScroll.Value + (cr.Right - this.panel2.ClientRectangle.Right);
                    }

                    // 当超出滚动条的范围时，赋值为最大
                    if (hNewV < this.panel2.HorizontalScroll.Minimum)
                    {
                        hNewV = this.panel2.HorizontalScroll.Minimum;
                    }
                    else if (hNewV > this.panel2.HorizontalScroll.Maximum)
                    {
                        hNewV = this.panel2.HorizontalScroll.Maximum;
                    }
                }

                if (!bV)
                {
                    // 判断是否上边超出限制
                    if (cr.Top < 0)
                    {
                        vNewV = this.panel2.VerticalScroll.Value + cr.Top;
                    }

                    // 判断下边是否超限
                    if (cr.Bottom > this.panel2.ClientRectangle.Height)
                    {
                        vNewV = this.panel2.VerticalScroll.Value + (cr.Bottom - this.panel2.ClientRectangle.Bottom);
                    }

                    // 当超出滚动条的范围时，赋值为最大
                    if (vNewV < this.panel2.VerticalScroll.Minimum)
                    {
                        vNewV = this.panel2.VerticalScroll.Minimum;
                    }
                    else if (vNewV > this.panel2.VerticalScroll.Maximum)
                    {
                        vNewV = this.panel2.VerticalScroll.Maximum;
                    }
                }

                Console.WriteLine(cr.ToString());
                Console.Write("===================================" + Environment.NewLine);
                // Both bars are always reassigned. The empty catch ignores any failure to set
                // them.
                this.panel2.HorizontalScroll.Value = hNewV;
                this.panel2.VerticalScroll.Value = vNewV;

                // panel4.Left becomes negative as panel2 scrolls, so each ruler is repositioned to
                // 22 pixels past the scrolled canvas origin.
                this.rulerH.Left = this.panel4.Left + 22;
                this.rulerV.Top = this.panel4.Top + 22;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 当鼠标超出分割面板的位置时，让分割面板自动移动进入视野
        /// </summary>
        /// <param name="mea"></param>
        private void AdjustScrollLocation(MouseEventArgs mea)
        {
            // Scrolls vertically only, and only after a drag has recorded m_BeginMoveMouse. The
            // horizontal bar is reassigned its current value.
            if (m_BeginMoveMouse == Point.Empty)
            {
                return;
            }

            try
            {
                int hV = 0;
                int vV = 0;
                hV = this.panel2.HorizontalScroll.Value;
                vV = this.panel2.VerticalScroll.Value;

                // 根据鼠标移动的情况进行移动
                if (mea.Location.Y < this.panel2.VerticalScroll.Value)   // 向上移动超出界限
                {
                    if (mea.Y < m_BeginMoveMouse.Y)
                    {
                        // Moving up past the visible top scrolls up by the distance moved since
                        // the last recorded point, clamped to Minimum.
                        vV = this.panel2.VerticalScroll.Value - (m_BeginMoveMouse.Y - mea.Y);
                    }

                    if (vV < this.panel2.VerticalScroll.Minimum)
                    {
                        vV = this.panel2.VerticalScroll.Minimum;
                    }
                }

                if (mea.Y > this.panel2.VerticalScroll.Value + this.panel2.ClientRectangle.Height)  // 向下移动超出界限
                {
                    if (mea.Y > m_BeginMoveMouse.Y)
                    {
                        // Moving down past the visible bottom scrolls by how far the point lies
                        // below it, clamped to Maximum.
                        vV = this.panel2.VerticalScroll.Value + (mea.Y - this.panel2.VerticalScroll.Value - this.panel2.ClientRectangle.Height);
                    }

                    if (vV > this.panel2.VerticalScroll.Maximum)
                    {
                        vV = this.panel2.VerticalScroll.Maximum;
                    }
                }

                this.panel2.HorizontalScroll.Value = hV;
                this.panel2.VerticalScroll.Value = vV;
                this.rulerH.Left = this.panel4.Left + 22;
                this.rulerV.Top = this.panel4.Top + 22;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 根据鼠标点调整面板的滚动条
        /// </summary>
        /// <param name="scrPoint"></param>
        private void AdjustScrollLocation(Point scrPoint)
        {
            // A point above panel2 scrolls up by its distance above the top. A point below scrolls
            // down by its distance past panel2's height. For example, a cursor 15 pixels below
            // scrolls 15 further down. Both bars are clamped to their range.
            Point cPoint = this.panel2.PointToClient(scrPoint);

            if (cPoint.Y < 0)
            {
                if (this.panel2.VerticalScroll.Value + cPoint.Y < this.panel2.VerticalScroll.Minimum)
                {
                    this.panel2.VerticalScroll.Value = this.panel2.VerticalScroll.Minimum;
                }
                else
                {
                    this.panel2.VerticalScroll.Value = this.panel2.VerticalScroll.Value + cPoint.Y;
                }
            }
            else
            {
                int offset = cPoint.Y - this.panel2.Height;
                if (offset > 0)
                {
                    if (this.panel2.VerticalScroll.Value + offset > this.panel2.VerticalScroll.Maximum)
                    {
                        this.panel2.VerticalScroll.Value = this.panel2.VerticalScroll.Maximum;
                    }
                    else
                    {
                        this.panel2.VerticalScroll.Value = this.panel2.VerticalScroll.Value + offset;
                    }
                }
            }

            // The same rule applies horizontally, using panel2's width.
            if (cPoint.X < 0)
            {
                if (this.panel2.HorizontalScroll.Value + cPoint.X < this.panel2.HorizontalScroll.Minimum)
                {
                    this.panel2.HorizontalScroll.Value = this.panel2.HorizontalScroll.Minimum;
                }
                else
                {
                    this.panel2.HorizontalScroll.Value = this.panel2.HorizontalScroll.Value + cPoint.X;
                }
            }
            else
            {
                int offset = cPoint.X - this.panel2.Width;
                if (offset > 0)
                {
                    if (this.panel2.HorizontalScroll.Value + offset > this.panel2.HorizontalScroll.Maximum)
                    {
                        this.panel2.HorizontalScroll.Value = this.panel2.HorizontalScroll.Maximum;
                    }
                    else
                    {
                        this.panel2.HorizontalScroll.Value = this.panel2.HorizontalScroll.Value + offset;
                    }
                }
            }

            // Keeps the rulers aligned with the canvas after scrolling.
            rulerH.Left = this.panel4.Left + 22;
            rulerV.Top = this.panel4.Top + 22;
        }

        private void Canvas_PropertyValueChanged(object sender, string pName, object pValue)
        {
            switch (pName)
            {
                case "Size":
                    // A new canvas size re-lays out the panels and rulers. The canvas is then
                    // re-announced so the host's property view refreshes.
                    AdjustDrawCanvas();
                    OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
                    break;
                case "BackColor":
                    this.panel3.BackColor = (Color)pValue;
                    break;
                case "Orientation":
                    // Switching orientation swaps width and height. For example, an 800x600 canvas
                    // becomes 600x800.
                    int w = m_DrawCanvas.Width;
                    int h = m_DrawCanvas.Height;
                    m_DrawCanvas.Size = new Size(h, w);
                    break;
                case "IsLineCross":
                    this.panel3.Invalidate();
                    break;
                case "PropSetting":
                    DrawCanvas dc = sender as DrawCanvas;
                    // A canvas-wide settings edit is pushed into the model's settings.
                    this.pd.FixFlowPropSetting(dc.PropSetting.PropTable);
                    break; 
                default:
                    break;
            }
        }

        private void Canvas_BeforeComponetSettingEdit(object sender, DrawCanvas.ComponetSettingEditEventArgs e)
        {
            // DataTable.Clone copies only the schema, so the combined table starts empty with the
            // same columns as the flow's settings. Without existing settings a new, empty settings
            // table is created.
            DataTable dsAll;
            if (this.pd.PropertySetting == null)
            {
                dsAll = WorkFlowDefinition.DatabaseManager.CreateComponetSettingTable();
            }
            else
            {
                dsAll = this.pd.PropertySetting.Clone();
            }

            string[][] Items = WorkFlowDefinition.GlobalVars.GetYwCtrlItems(this.pd.YwComponents, WorkFlowDefinition.YwCtrlType.StepItem, this.pd.WfConfig.SelCtrls);
            // With no business controls on the host, no step rows are added and an empty table is
            // returned.
            if (Items[0].Length > 0)
            {
                List<WorkFlowDefinition.Node> nodeList = new List<WorkFlowDefinition.Node>();
                foreach (WorkFlowDefinition.Node node in this.pd.GraphNode.Values)
                {
                    WorkFlowDefinition.RealNode rn = node as WorkFlowDefinition.RealNode;
                    // Visual, external-process and free-send steps, and the raw step-type value
                    // 999 (also filtered when saving), have no component settings.
                    if (rn != null && rn.StepType != WorkFlowDefinition.NodeType.Visual && rn.StepType != WorkFlowDefinition.NodeType.ExternalProcess &&
                        rn.StepType != WorkFlowDefinition.NodeType.FreeSend && (int)rn.StepType != 999)
                    {
                        nodeList.Add(node);
                    }
                }
                if (nodeList.Count > 0)
                {
                    WorkFlowDefinition.NodeComparer nc = new WorkFlowDefinition.NodeComparer();
                    // Steps are merged in NodeComparer order, so the editor lists them in a stable
                    // sequence.
                    nodeList.Sort(nc);
                    foreach (WorkFlowDefinition.Node node in nodeList)
                    {
                        WorkFlowDefinition.RealNode rn = node as WorkFlowDefinition.RealNode;
                        DataTable ds = WorkFlowDefinition.DatabaseManager.FixStepComponetSettingTable(Items, rn.PropSetting.PropTable, rn.NodeID.ToString(),
                            string.IsNullOrEmpty(rn.Text) ? rn.StepName : rn.Text);
                        if (ds != null && ds.Rows.Count > 0)
                        {
                            dsAll.Merge(ds);
                        }
                    }
                }
            }
            // AcceptChanges marks all merged rows unchanged, so the editor starts with no pending
            // edits.
            dsAll.AcceptChanges();
            e.ComponetSetting = new WorkFlowDefinition.CtrolProperty(dsAll);
            e.ComponetSetting.YwComponents = this.pd.YwComponents;
            e.ComponetSetting.Config = this.pd.WfConfig;
        }

        /// <summary>
        /// 改变光标
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="cLoc"></param>
        private void ChangeCursor(Guid guid, WorkFlowDefinition.CursorLocation cLoc)
        {
            // Endpoints and points on a line show a cross cursor. A line body and a shape body
            // show a move cursor. The tooltip is enabled only for a line body or a node's body,
            // and is turned off when nothing is under the mouse.
            switch (cLoc)
            {
                case WorkFlowDefinition.CursorLocation.NoPoint:
                    this.Cursor = Cursors.Default;
                    toolTip1.Active = false;
                    break;
                case WorkFlowDefinition.CursorLocation.BeginPoint:
                    this.Cursor = Cursors.Cross;
                    break;
                case WorkFlowDefinition.CursorLocation.EndPoint:
                    this.Cursor = Cursors.Cross;
                    break;
                case WorkFlowDefinition.CursorLocation.PointLocation:
                    this.Cursor = Cursors.Cross;
                    break;
                case WorkFlowDefinition.CursorLocation.LinePoint:
                    this.Cursor = Cursors.SizeAll;
                    toolTip1.SetToolTip(panel3, "line");
                    toolTip1.Active = true;
                    break;
                case WorkFlowDefinition.CursorLocation.MoveShape:
                    this.Cursor = Cursors.SizeAll;
                    if (guid != Guid.Empty)
                    {
                        if (pd.GraphNode.ContainsKey(guid))
                        {
                            toolTip1.SetToolTip(panel3, pd.GraphNode[guid].ToolTip);
                            toolTip1.Active = true;
                        }
                    }
                    break;
                default:
                    this.Cursor = Cursors.Default;
                    break;
            }
        }

        /// <summary>
        /// 获取多个选中对象的画布区域
        /// </summary>
        /// <returns></returns>
        private Region GetInvalidateRegion()
        {
            // Union of the ids before the gesture and the current selection, so both the old and
            // the new positions are repainted.
            Region rgn = GetInvalidateRegion(m_PreSelGuids);
            rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray()));
            return rgn;
        }

        private Region GetInvalidateRegion(Guid[] ids)
        {
            // Built in real coordinates. A shape also contributes every line joined to it, since
            // those lines redraw when the shape moves. Ids missing from the model are skipped.
            Region rgn = new Region();
            rgn.MakeEmpty();
            if (ids.Length == 0)
            {
                return rgn;
            }
            for (int i = 0; i < ids.Length; i++)
            {
                Guid id = ids[i];
                if (pd.GraphElement.ContainsKey(id))
                {
                    rgn.Union(pd.GraphElement[id].ShapeRegion);
                    if (pd.GraphElement[id] is WorkFlowDefinition.Shape)
                    {
                        Guid[] lines = GetLinkLineOfShape(id);
                        if (lines.Length > 0)
                        {
                            foreach (Guid lineID in lines)
                            {
                                rgn.Union(pd.GraphElement[lineID].ShapeRegion);
                            }
                        }
                    }
                }
            }
            // The region is then scaled to panel pixels. For example, at scale 1.5 an area
            // starting at (100,40) becomes (150,60).
            if (m_DrawCanvas.Scale != 1f)
            {
                Matrix m = new Matrix();
                m.Scale(m_DrawCanvas.Scale, m_DrawCanvas.Scale);
                rgn.Transform(m);
            }
            return rgn;
        }

        private void ClickShape(Guid id, Keys key)
        {
            // An id the model does not hold is ignored. This matters for ids reported back by
            // validation errors.
            if (!pd.GraphElement.ContainsKey(id))
            {
                return;
            }
            Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());
            bool shouldrefresh = false;
            if (key == Keys.Control) //按下 CTRL 键进行多选
            {
                // Ctrl toggles the element in or out of the selection.
                if (m_MultiSelShapeList.Contains(id)) //如果此点已经存在，则删除
                {
                    m_MultiSelShapeList.Remove(id);
                }
                else
                {
                    m_MultiSelShapeList.Add(id);
                }
                shouldrefresh = true;
            }
            else
            {
                // A plain click on an element that is already selected leaves the multi-selection
                // intact, so a following drag still moves all of them.
                if (!m_MultiSelShapeList.Contains(id)) //如果此点正好是多个点中的一个，则不要做更改 ， 因为要考虑到拖动操作
                {
                    m_MultiSelShapeList.Clear();
                    m_MultiSelShapeList.Add(id);
                    shouldrefresh = true;
                }
            }
            // The host is told every time, but the canvas repaints only when the selection
            // actually changed.
            NotifyParentObj(m_MultiSelShapeList.ToArray());
            if (shouldrefresh)
            {
                rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray()));
                panel3.Invalidate(rgn);
            }
        }

        private void wfm_CreateCondition(object sender, Guid[] nodeArr, OpSource os)
        {
            if (nodeArr.Length == 0)
            {
                return;
            }
            // Each node the manager reports is passed to fcm to build its follow-on steps from the
            // relations.
            foreach (Guid node in nodeArr)
            {
                fcm.CreateNextStepsByRelation(node);
            }
        }

        private void wfm_WorkFlowChanged(object sender, EventArgs e)
        {
            OnWorkFlowChanged(e);
        }

        void pd_LoadShape(object sender, Hashtable propTables)
        {
            // While pd loads, each stored shape's property tables are turned into a drawn shape by
            // wfm.
            wfm.CreateShape(propTables);
        }

        void pd_TransitionListChanged(object sender, Guid guid)
        {
            // When a node's transition list changes, wfm adds the matching shapes.
            wfm.CreateShapeByCondition(guid);
        }

        void pd_ChangeShapeLocation(object sender, Guid guid, Point pt)
        {
            if (!this.pd.GraphElement.ContainsKey(guid))
            {
                return;
            }

            // pt is in ruler units. It is converted to panel points and then to real coordinates
            // before a single-element clone is built at the new location.
            Point curPt = pd.GraphElement[guid].Location;
            Point touPt = this.m_DrawCanvas.PointToReal(this.m_DrawCanvas.PointFromRuler(pt));
            List<Guid> lst = new List<Guid>();
            lst.Add(guid);
            m_TmpShapeTable = wfm.CreateTempShape(lst, curPt, touPt, Keys.None);

            if (this.m_MultiSelShapeList.Count == 1)
            {
                m_MoveSingle = true;
            }

            // The moved element is added to the pre-selection so its old area is repainted. The
            // move is committed with isSetLoc false.
            if (Array.IndexOf<Guid>(m_PreSelGuids, guid) < 0)
            {
                Array.Resize<Guid>(ref m_PreSelGuids, m_PreSelGuids.Length + 1);
                m_PreSelGuids[m_PreSelGuids.Length - 1] = guid;
            }
            MoveShape(Keys.None, false);
        }

        void FreeSet_GetNodeParent(ref WorkFlowDefinition.Node nn)
        {
            // Returns the first free-send node found. If there is none, the ref argument is left
            // as the caller passed it.
            foreach (WorkFlowDefinition.Node n in pd.GraphNode.Values)
            {
                if (n.StepType == WorkFlowDefinition.NodeType.FreeSend)
                {
                    nn = n;
                    break;
                }
            }
        }

        void pd_CreateNextFromVisio(Guid beginNode)
        {
            fcm.CreateNextStepsByRelation(beginNode);
        }

        void wfm_CreateShape(object sender, Guid guid)
        {
            // Each newly created shape becomes the sole selection.
            ClickShape(guid, Keys.None);
        }

        void pd_WorkFlowSaving(object sender, WorkFlowDefinition.ProcessDefinition.WorkFlowSavingEventArgs e)
        {
            // The canvas appearance is written into the saved data: colour as ARGB, orientation as
            // an int, plus scale and size.
            WorkFlowDefinition.Canvas canvas = new WorkFlowDefinition.Canvas();
            canvas.BackColor = this.m_DrawCanvas.BackColor.ToArgb();
            canvas.Orientation = (int)this.m_DrawCanvas.Orientation;
            canvas.Scale = this.m_DrawCanvas.Scale;
            canvas.Width = this.m_DrawCanvas.Width;
            canvas.Height = this.m_DrawCanvas.Height;
            e.DrawCanvas = canvas;

            IEnumerator nodeEnum;
            //过滤自由发送节点
            nodeEnum = this.pd.GraphNode.Values.GetEnumerator();
            // Nodes with step type 999 are removed and the current free-send set is added back.
            // The saved graph therefore holds exactly the set shown in the free-send editor. Each
            // entry is cast to RealNode.
            List<Guid> delLst = new List<Guid>();
            while (nodeEnum.MoveNext())
            {
                if ((int)(nodeEnum.Current as WorkFlowDefinition.Node).StepType == 999)
                {
                    delLst.Add((nodeEnum.Current as WorkFlowDefinition.Node).NodeID);
                }
            }
            foreach (Guid gid in delLst)
            {
                pd.GraphNode.Remove(gid);
            }
            delLst.Clear();
            if (m_DrawCanvas.FreeSet.HasFreeSet)
            {
                foreach (WorkFlowDefinition.Node n in m_DrawCanvas.FreeSet.FreeNode)
                {
                    WorkFlowDefinition.RealNode rn = (WorkFlowDefinition.RealNode)n;
                    pd.GraphNode.Add(rn.NodeID, rn);
                }
            }
        }

        void pd_WorkFlowOpened(object sender, WorkFlowDefinition.ProcessDefinition.WorkFlowSavingEventArgs e)
        {
            // ManualReset is set and the settings are reloaded even when the stored flow carries
            // no canvas data.
            m_DrawCanvas.ManualReset = true;
            m_DrawCanvas.PropSetting = new WorkFlowDefinition.CtrolProperty(this.pd.PropertySetting);
            WorkFlowDefinition.Canvas canvas = e.DrawCanvas;
            if (canvas == null)
            {
                return;
            }
            // Restores the canvas appearance saved by pd_WorkFlowSaving.
            this.m_DrawCanvas.BackColor = Color.FromArgb(canvas.BackColor);
            this.m_DrawCanvas.Scale = canvas.Scale;
            this.m_DrawCanvas.Orientation = (Orientation)canvas.Orientation;
            this.m_DrawCanvas.Size = new Size(canvas.Width, canvas.Height);
            List<WorkFlowDefinition.Node> nList = new List<WorkFlowDefinition.Node>();
            // Nodes with step type 999 become the free-send set. The icon is shown only when that
            // set is present.
            foreach (WorkFlowDefinition.Node n in pd.GraphNode.Values)
            {
                if ((int)n.StepType == 999)
                {
                    nList.Add(n);
                }
            }
            this.m_DrawCanvas.FreeSet.FreeNode = nList.ToArray();

            pictureBox1.Visible = this.m_DrawCanvas.FreeSet.HasFreeSet;
            // For example, a saved scale of 1.25 puts "125%" in the zoom combo. Setting the text
            // does not raise SelectedIndexChanged.
            this.ZoomComboBox.Text = Convert.ToString(canvas.Scale * 100) + "%";
        }

        void wfm_RefreshCopyShape(object sender, List<Guid> cpyShapes)
        {
            // Pasted or copied elements replace the selection. Both the pre-selection and the new
            // elements are repainted.
            m_MultiSelShapeList.Clear();
            m_MultiSelShapeList.AddRange(cpyShapes);
            NotifyParentObj(m_MultiSelShapeList.ToArray());
            panel3.Invalidate(GetInvalidateRegion());
        }

        private void CreateMoveShapes(Point ptSrc, Point ptDst, Keys key)
        {
            // Both points are converted to real coordinates, so the clones are offset in model
            // units whatever the zoom.
            m_TmpShapeTable.Clear();
            Point pSource = m_DrawCanvas.PointToReal(ptSrc);
            Point pDest = m_DrawCanvas.PointToReal(ptDst);

            if (key == Keys.Control)//多个拷贝
            {
                // A Ctrl-drag clones every selected element with the same offset. No attach-point
                // highlight is computed for copies.
                foreach (Guid id in m_MultiSelShapeList)
                {
                    WorkFlowDefinition.BaseShape myShape = pd.GraphElement[id].Clone();
                    myShape.Offset(pSource, pDest, WorkFlowDefinition.OffsetMode.Forward);
                    m_TmpShapeTable.Add(id, myShape);
                }
            }
            else
            {
                if (m_MultiSelShapeList.Count == 1)
                {
                    m_MoveSingle = true;
                    Guid guid = m_MultiSelShapeList[0];
                    // A single line is reshaped according to which part was grabbed (m_CL). A
                    // single shape is moved whole. Either way the attach-point highlight is
                    // recomputed.
                    if (pd.GraphElement[guid] is WorkFlowDefinition.Line)
                    {
                        m_TmpShapeTable = wfm.CreateTempLine(guid, m_CL, pSource, pDest, key);
                    }
                    else
                    {
                        m_TmpShapeTable = wfm.CreateTempShape(m_MultiSelShapeList, pSource, pDest, key);
                    }
                    SetSensitiveRectangle(guid, m_CL);
                }
                else
                {
                    m_TmpShapeTable = wfm.CreateTempShape(m_MultiSelShapeList, pSource, pDest, key);
                }
            }
        }

        private void SetSensitiveRectangle(Guid guid, WorkFlowDefinition.CursorLocation cl)
        {
            // Cleared first, so a stale highlight never survives a frame in which the element has
            // no clone.
            m_SenRectangle = Rectangle.Empty;
            if (!m_TmpShapeTable.ContainsKey(guid))
            {
                return;
            }
            if (m_TmpShapeTable[guid] is WorkFlowDefinition.Line)
            {
                m_SenRectangle = GetSensitiveRectangleByLine(guid, cl);
            }
            else
            {
                m_SenRectangle = GetSensitiveRectangleByShape(guid);
            }
        }

        /// <summary>
        /// 获取基于线的敏感区域，计算区域的时候，画布坐标
        /// </summary>
        /// <param name="guid">活动线的标识</param>
        /// <param name="cl">操作标识</param>
        /// <returns></returns>
        private Rectangle GetSensitiveRectangleByLine(Guid guid, WorkFlowDefinition.CursorLocation cl)
        {
            // No highlight when a bend point is dragged, or when the body of a line that is
            // already connected is dragged.
            Rectangle rt = Rectangle.Empty;
            if (cl == WorkFlowDefinition.CursorLocation.PointLocation)
            {
                return rt;
            }
            if (cl == WorkFlowDefinition.CursorLocation.LinePoint && pd.GraphRelation.ContainsKey(guid))
            {
                return rt;
            }
            if (!m_TmpShapeTable.ContainsKey(guid))
            {
                return rt;
            }

            WorkFlowDefinition.Line myLine = m_TmpShapeTable[guid] as WorkFlowDefinition.Line;
            if (myLine == null)
            {
                return rt;
            }

            Guid[] IDs = new Guid[] { Guid.Empty, Guid.Empty };
            int cIndex = -1; // 通过判断，计算线的端点连接到了形状的第几个连接点上
            switch (cl)
            {
                case WorkFlowDefinition.CursorLocation.LinePoint:
                    // For a free line dragged by its body, the first shape containing either end
                    // at an adjustable connect point is highlighted.
                    foreach (Guid id in pd.GraphElement.Keys)
                    {
                        WorkFlowDefinition.Shape s = pd.GraphElement[id] as WorkFlowDefinition.Shape;
                        if (s != null)
                        {
                            bool cb = false;
                            bool cb2 = false;

                            Rectangle rct = s.ShapeRectBounds;
                            if (rct.Contains(myLine.BeginPoint)) //开始点碰到了形状 画布坐标计算的
                            {
                                cIndex = s.NearConnectPoint(myLine.BeginPoint);
                                if (wfm.IsAdjust(s, WorkFlowDefinition.ConnectPoint.BeginPoint)) // 只拖动开始点
                                {
                                    cb = true;
                                }
                            }
                            else if (rct.Contains(myLine.EndPoint))
                            {
                                cIndex = s.NearConnectPoint(myLine.EndPoint);
                                if (wfm.IsAdjust(s, WorkFlowDefinition.ConnectPoint.EndPoint))
                                {
                                    cb2 = true;
                                }
                            }

                            // An 8x8 box is centred on the shape's connect point nearest the line
                            // end.
                            if (cb || cb2) //表示这个点是可链接性的
                            {
                                //画布坐标
                                rt = CreateRectangle(s.ConnectPoints[cIndex], 8, 8);
                                break;
                            }
                        }
                    }
                    break;
                case WorkFlowDefinition.CursorLocation.BeginPoint:
                    foreach (Guid id in pd.GraphElement.Keys)
                    {
                        WorkFlowDefinition.Shape s = pd.GraphElement[id] as WorkFlowDefinition.Shape;
                        if (s != null)
                        {
                            Rectangle rct = s.ShapeRectBounds;
                            if (rct.Contains(myLine.BeginPoint))
                            {
                                if (pd.GraphRelation.ContainsKey(guid))//如果已经存在此对象，就需要计算是否符合一定的规则或是否是自己对自己的情况
                                {
                                    // The joints give the shapes at the line's begin and end as
                                    // [begin, end]. A new begin shape must satisfy the response
                                    // rule toward the current end shape, or it is skipped.
                                    // Reaching the end shape itself, which would make a self-loop,
                                    // stops the search with no highlight.
                                    IDs = pd.GraphRelation[guid].GetLineJoints(guid);
                                    if (IDs[1] != id)
                                    {
                                        if (!wfm.CheckResponseRestriction(s.NodeID, IDs[1]))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                // Highlights the line's current begin shape, or any shape whose
                                // begin connection is adjustable.
                                if (IDs[0] == id || wfm.IsAdjust(s, WorkFlowDefinition.ConnectPoint.BeginPoint))
                                {
                                    cIndex = s.NearConnectPoint(myLine.BeginPoint);
                                    rt = CreateRectangle(s.ConnectPoints[cIndex], 8, 8);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case WorkFlowDefinition.CursorLocation.EndPoint:
                    foreach (Guid id in pd.GraphElement.Keys) // 目标形状在当前位置
                    {
                        WorkFlowDefinition.Shape s = pd.GraphElement[id] as WorkFlowDefinition.Shape;
                        if (s != null)
                        {
                            Rectangle rct = s.ShapeRectBounds;
                            if (rct.Contains(myLine.EndPoint))
                            {
                                if (pd.GraphRelation.ContainsKey(guid))
                                {
                                    // Mirror of the begin-point case. The candidate end shape is
                                    // checked against the current begin shape, and reaching the
                                    // begin shape itself stops the search.
                                    IDs = pd.GraphRelation[guid].GetLineJoints(guid);
                                    if (IDs[0] != id)
                                    {
                                        if (!wfm.CheckResponseRestriction(IDs[0], s.NodeID))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                if (IDs[1] == id || wfm.IsAdjust(s, WorkFlowDefinition.ConnectPoint.EndPoint))
                                {
                                    cIndex = s.NearConnectPoint(myLine.EndPoint);
                                    rt = CreateRectangle(s.ConnectPoints[cIndex], 8, 8);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            return rt;
        }

        /// <summary>
        /// 获取基于形状的敏感区域
        /// </summary>
        /// <param name="guid">活动形状的标识</param>
        /// <returns></returns>
        private Rectangle GetSensitiveRectangleByShape(Guid guid)
        {
            Rectangle rt = Rectangle.Empty;

            if (!m_TmpShapeTable.ContainsKey(guid))
            {
                return rt;
            }

            // No highlight unless the dragged clone is a shape, and unless at least one of its
            // begin or end connections is adjustable.
            WorkFlowDefinition.Shape mShape = m_TmpShapeTable[guid] as WorkFlowDefinition.Shape;
            if (mShape == null)
            {
                return rt;
            }

            // 边界点符合变化
            bool isB = wfm.IsAdjust(mShape, WorkFlowDefinition.ConnectPoint.BeginPoint);
            // 结束点符合变化
            bool isE = wfm.IsAdjust(mShape, WorkFlowDefinition.ConnectPoint.EndPoint);

            // 两边都不符合
            if (!isB && !isE)
            {
                return rt;
            }

            bool cb = false;
            int cIndex = -1;
            foreach (Guid id in pd.GraphElement.Keys)
            {
                // Lines being dragged along with the shape are not candidates.
                if (m_TmpShapeTable.ContainsKey(id))
                {
                    continue;
                }

                WorkFlowDefinition.Line line = pd.GraphElement[id] as WorkFlowDefinition.Line;
                if (line != null)
                {
                    cb = false;

                    Rectangle rct = mShape.ShapeRectBounds;
                    // The first unmoved line with an end inside the shape's bounds decides the
                    // result. A begin point needs an adjustable begin and InCount 0. An end point
                    // needs an adjustable end and OutCount 0. An existing joint must also pass the
                    // response rule.
                    if (rct.Contains(line.BeginPoint))
                    {
                        if (!isB || line.InCount != 0)   //不是输入点的组合
                        {
                            continue;
                        }

                        cb = true;
                        cIndex = mShape.NearConnectPoint(line.BeginPoint);

                        if (pd.GraphRelation.ContainsKey(id))
                        {
                            WorkFlowDefinition.Joint jj = pd.GraphRelation[id].Find(id, WorkFlowDefinition.ConnectPoint.BeginPoint); // 获取的包含出和入的连接关系
                            if (jj != null && !wfm.CheckResponseRestriction(guid, jj.ShapeID))
                            {
                                cb = false;
                            }
                        }
                        break;
                    }
                    else if (rct.Contains(line.EndPoint))
                    {
                        if (!isE || line.OutCount != 0)
                        {
                            continue;
                        }
                        cb = true;
                        cIndex = mShape.NearConnectPoint(line.EndPoint);

                        if (pd.GraphRelation.ContainsKey(id))
                        {
                            WorkFlowDefinition.Joint jj = pd.GraphRelation[id].Find(id, WorkFlowDefinition.ConnectPoint.EndPoint); // 找出和开始点有连接的形状，现在看连接是否合理
                            if (jj != null && !wfm.CheckResponseRestriction(jj.ShapeID, guid))
                            {
                                cb = false;
                            }
                        }
                        break;
                    }
                }
            }

            if (cb)
            {
                rt = CreateRectangle(mShape.ConnectPoints[cIndex], 8, 8);
            }
            return rt;
        }

        private Rectangle CreateRectangle(Point cp, int x, int y)
        {
            // Centres the box on the point. For example, (100,50) with 8 and 8 gives the rectangle
            // (96,46,8,8).
            Point pt = new Point(cp.X - x / 2, cp.Y - y / 2);
            return new Rectangle(pt, new Size(x, y));
        }

        private void DelShape()
        {
            // The undo snapshot is pushed and the region captured before deletion, because deleted
            // elements can no longer supply their areas.
            pd.Push();
            Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());
            wfm.DeleteFlowChart(m_MultiSelShapeList, true);
            m_TmpShapeTable.Clear();
            m_MultiSelShapeList.Clear();
            m_ClickGuid = Guid.Empty;
            m_CanMove = false;
            // After a delete the host receives null, not the canvas.
            OnSelectedShapeChanged(null, "");
            panel3.Invalidate(rgn);
            rgn.Dispose();
            rgn = null;
        }

        /// <summary>
        /// 绘制鼠标拖动形成的选取区域
        /// </summary>
        /// <param name="ptStart">窗口坐标</param>
        /// <param name="ptEnd">窗口坐标</param>
        private void DrawMultiSelRectangle(Point ptStart, Point ptEnd)
        {
            // The band is kept in real coordinates and drawn over a copy of the snapshot. The
            // whole bitmap is then stretched to panel3's size, so the band and the chart scale
            // together.
            Rectangle rect = GenerateRectangle(ptStart, ptEnd);
            //世界坐标
            m_SelRectangle = m_DrawCanvas.RectangleToReal(rect);

            if (m_OrgBitmap == null)
            {
                m_OrgBitmap = GenerateOriginalBitmap(this.m_DrawCanvas.Width, this.m_DrawCanvas.Height);
            }

            Bitmap bitmap = (Bitmap)m_OrgBitmap.Clone();
            Graphics g = Graphics.FromImage(bitmap);
            Pen p = new Pen(Brushes.Blue);
            p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            p.DashOffset = 5;
            g.DrawRectangle(p, m_SelRectangle);
            // Alpha 150 keeps the shapes under the band visible.
            SolidBrush brush = new SolidBrush(Color.FromArgb(150, 244, 244, 255));
            g.FillRectangle(brush, m_SelRectangle);
            brush.Dispose();
            p.Dispose();
            p = null;
            g.Dispose();
            g = null;

            Graphics G = panel3.CreateGraphics();
            G.DrawImage(bitmap, new Rectangle(new Point(0, 0), new Size(panel3.Width, panel3.Height)));
            bitmap.Dispose();
            bitmap = null;
            G.Dispose();
            G = null;
        }

        private void MoveLineText(Point pf)
        {
            // The first line whose caption rectangle contains the press point starts a caption
            // drag. The point is passed without converting to real coordinates.
            foreach (Guid id in pd.GraphElement.Keys)
            {
                if (pd.GraphElement[id] is WorkFlowDefinition.Line)
                {
                    if ((pd.GraphElement[id] as WorkFlowDefinition.Line).IsInTextRect(pf))
                    {
                        this.m_MoveTextGuid = id;
                        // TextRectangle is a comma-separated string whose first two fields are
                        // read as left and top.
                        string[] strPosition = (pd.GraphElement[id] as WorkFlowDefinition.Line).TextRectangle.Split(",".ToCharArray());
                        this.m_MoveText = new Label();
                        this.m_MoveText.Parent = this.panel3;
                        this.m_MoveText.Font = (pd.GraphElement[id] as WorkFlowDefinition.Line).TextFont;
                        this.m_MoveText.ForeColor = (pd.GraphElement[id] as WorkFlowDefinition.Line).TextColor;
                        //清空背景色
                        this.m_MoveText.BackColor = this.m_DrawCanvas.BackColor;
                        this.m_MoveText.AutoSize = true;

                        m_MoveTextBTop = Convert.ToInt32(strPosition[1]);
                        m_MoveTextBLeft = Convert.ToInt32(strPosition[0]);

                        this.m_MoveText.Top = m_MoveTextBTop;
                        this.m_MoveText.Left = m_MoveTextBLeft;
                        this.m_IsMoveText = true;
                        this.m_MoveText.Text = (pd.GraphElement[id] as WorkFlowDefinition.Line).Text;
                        // The start point is stored in screen coordinates, matching how
                        // panel3_MouseMove positions the label.
                        this.m_MoveTextBeginPoint = this.PointToScreen(pf);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 根据鼠标点获取形状的标识符
        /// </summary>
        /// <param name="pf">鼠标的窗口坐标</param>
        /// <returns></returns>
        private Guid FindShape(Point pf)
        {
            // Selected elements are tested first so an overlapping selected element wins. Then the
            // rest are tested in dictionary order. Returns Guid.Empty when nothing is under the
            // point.
            Guid id = Guid.Empty;
            Point ptf = m_DrawCanvas.PointToReal(pf);
            foreach (Guid gid in m_MultiSelShapeList)
            {
                if (pd.GraphElement.ContainsKey(gid) && pd.GraphElement[gid].IsVisible(ptf))
                {
                    id = gid;
                    break;
                }
            }
            if (id == Guid.Empty)
            {
                foreach (Guid gid in pd.GraphElement.Keys)
                {
                    if (!m_MultiSelShapeList.Contains(gid))
                    {
                        if (pd.GraphElement[gid].IsVisible(ptf))
                        {
                            id = gid;
                            break;
                        }
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// 通过形状和鼠标的位置获取鼠标所在的位置标识
        /// </summary>
        /// <param name="pf">鼠标的窗口位置</param>
        /// <returns></returns>
        private WorkFlowDefinition.CursorLocation GetMouseLocation(Point pf)
        {
            // Selected elements are asked first, and only where the point is visible on them.
            // Unselected elements are then asked in order until one reports a location. NoPoint is
            // returned for an empty model or no hit.
            if (pd.GraphElement.Count == 0)
            {
                return WorkFlowDefinition.CursorLocation.NoPoint;
            }
            WorkFlowDefinition.CursorLocation myLoc = WorkFlowDefinition.CursorLocation.NoPoint;
            Point ptf = m_DrawCanvas.PointToReal(pf);
            foreach (Guid id in m_MultiSelShapeList)
            {
                if (pd.GraphElement.ContainsKey(id) && pd.GraphElement[id].IsVisible(ptf))
                {
                    myLoc = pd.GraphElement[id].GetPointLocation(ptf);
                    if (myLoc != WorkFlowDefinition.CursorLocation.NoPoint)
                    {
                        return myLoc;
                    }
                }
            }
            if (pd.GraphElement.Count > 0)
            {
                foreach (Guid id in pd.GraphElement.Keys)
                {
                    if (!m_MultiSelShapeList.Contains(id))
                    {
                        myLoc = pd.GraphElement[id].GetPointLocation(ptf);
                        if (myLoc != WorkFlowDefinition.CursorLocation.NoPoint)
                        {
                            break;
                        }
                    }
                }
            }
            return myLoc;
        }

        /// <summary>
        /// 获取多个形状的外接区域，世界坐标
        /// </summary>
        /// <param name="source">形状表</param>
        /// <param name="idScope">形状的标识</param>
        /// <param name="isExtend">是否包含只连接到这些形状上的线</param>
        /// <returns></returns>
        private Rectangle GetMultiShapesBounds(Dictionary<Guid, WorkFlowDefinition.BaseShape> source, Guid[] idScope, bool isExtend)
        {
            // The result is Empty when no ids are given, or when the first id is not in source,
            // even if later ids are. Later ids missing from source are skipped.
            if (idScope.Length == 0)
            {
                return Rectangle.Empty;
            }
            if (!source.ContainsKey(idScope[0]))
            {
                return Rectangle.Empty;
            }
            Rectangle bounds = source[idScope[0]].ShapeRealBounds;
            for (int i = 1; i < idScope.Length; i++)
            {
                Guid id = idScope[i];
                if (source.ContainsKey(id))
                {
                    bounds = Rectangle.Union(bounds, source[id].ShapeRealBounds);
                }
            }
            // With isExtend, a line with exactly one joint, attached to one of the ids, is
            // included, because such a dangling line travels with its shape.
            if (isExtend)
            {
                List<Guid> lineList = new List<Guid>();
                foreach (Guid lineID in pd.GraphRelation.Keys)
                {
                    if (source.ContainsKey(lineID) && Array.IndexOf<Guid>(idScope, lineID) <= -1 && !lineList.Contains(lineID) && pd.GraphRelation[lineID].Count == 1)
                    {
                        WorkFlowDefinition.Joint joint = pd.GraphRelation[lineID][0];
                        if (Array.IndexOf<Guid>(idScope, joint.ShapeID) > -1)
                        {
                            lineList.Add(lineID);
                        }
                    }
                }
                if (lineList.Count > 0)
                {
                    foreach (Guid lineID in lineList)
                    {
                        bounds = Rectangle.Union(bounds, source[lineID].ShapeRealBounds);
                    }
                }
            }
            return bounds;
        }

        /// <summary>
        /// 获取连接到形状上的所有线
        /// </summary>
        /// <param name="guid">形状的标识</param>
        /// <returns></returns>
        private Guid[] GetLinkLineOfShape(Guid guid)
        {
            // Every line with a joint on the shape is listed once, even when both of its ends
            // touch that shape.
            List<Guid> lines = new List<Guid>();
            foreach (Guid lineID in pd.GraphRelation.Keys)
            {
                foreach (WorkFlowDefinition.Joint joint in pd.GraphRelation[lineID])
                {
                    if (joint.ShapeID == guid && !lines.Contains(lineID))
                    {
                        lines.Add(lineID);
                    }
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// 将鼠标点限制在画布范围内
        /// </summary>
        /// <param name="movePf">鼠标的窗口坐标</param>
        /// <returns></returns>
        private Point GetDstPointByPoint(Point movePf)
        {
            // Clamps each axis to panel3. For example, (-5,700) on a panel 600 high becomes
            // (0,600).
            Point dstPoint = movePf;
            if (movePf.X < 0)
            {
                dstPoint.X = 0;
            }
            if (movePf.X > panel3.Width)
            {
                dstPoint.X = panel3.Width;
            }
            if (movePf.Y < 0)
            {
                dstPoint.Y = 0;
            }
            if (movePf.Y > panel3.Height)
            {
                dstPoint.Y = panel3.Height;
            }
            return dstPoint;
        }

        /// <summary>
        /// 根据移动区域计算目标点，使区域不超出画布
        /// </summary>
        /// <param name="rect">移动区域，世界坐标</param>
        /// <param name="srcPf">开始点</param>
        /// <param name="movePf">当前点</param>
        /// <returns></returns>
        private Point GetDstPointByRect(Rectangle rect, Point srcPf, Point movePf)
        {
            // Shifts the target back so the scaled rectangle stays on the canvas. For example,
            // with the rectangle's left at 10 and a drag of -25, the left would reach -15, so the
            // target X is raised by 15. The net move becomes -10, leaving the rectangle at 0.
            Point dstPoint = movePf;
            Rectangle scaleRect = m_DrawCanvas.RectangleToScale(rect);
            int offsetX = movePf.X - srcPf.X;
            int offsetY = movePf.Y - srcPf.Y;
            if (scaleRect.Left + offsetX < 0)
            {
                dstPoint.X = movePf.X - (scaleRect.Left + offsetX);
            }
            if (scaleRect.Right + offsetX > panel3.Width)
            {
                dstPoint.X = movePf.X - (scaleRect.Right + offsetX - panel3.Width);
            }
            if (scaleRect.Top + offsetY < 0)
            {
                dstPoint.Y = movePf.Y - (scaleRect.Top + offsetY);
            }
            if (scaleRect.Bottom + offsetY > panel3.Height)
            {
                dstPoint.Y = movePf.Y - (scaleRect.Bottom + offsetY - panel3.Height);
            }
            return dstPoint;
        }

        private void InitializeWorkFlow()
        {
            // The default starting layout is sized to the whole canvas in real coordinates.
            wfm.InitializeWorkFlow(new Rectangle(0, 0, m_DrawCanvas.Width, m_DrawCanvas.Height));
        }

        /// <summary>
        /// 判别鼠标是否拖动的是一条线上的节点
        /// </summary>
        /// <param name="mShapes">形状列表</param>
        /// <param name="mCL">所在的位置</param>
        /// <returns></returns>
        private bool IsMovePointOfLine(List<Guid> mShapes, WorkFlowDefinition.CursorLocation mCL)
        {
            // A single line being reshaped at an end or bend point returns true. A line body also
            // returns true when the line is connected, since that drag is constrained. An
            // unconnected line's body moves as a whole and uses rectangle clamping instead.
            if (mShapes.Count == 1 && pd.GraphElement.ContainsKey(mShapes[0]) && pd.GraphElement[mShapes[0]] is WorkFlowDefinition.Line)
            {
                if (mCL == WorkFlowDefinition.CursorLocation.LinePoint)
                {
                    if (pd.GraphRelation.ContainsKey(mShapes[0])) //被连接的线
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 使用按键的方式移动形状
        /// </summary>
        private void MoveShape(Direction d)
        {
            // An undo snapshot is pushed for each key press, and the old areas are captured before
            // moving.
            pd.Push();
            Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());
            foreach (Guid id in m_MultiSelShapeList)
            {
                switch (d)
                {
                    case Direction.Up:
                        // Each element is offset by one real unit from its own LeftD/TopD. The
                        // manager then updates the stored location.
                        pd.GraphElement[id].Offset(new Point(pd.GraphElement[id].LeftD, pd.GraphElement[id].TopD), new Point(pd.GraphElement[id].LeftD, pd.GraphElement[id].TopD - 1));
                        break;
                    case Direction.Down:
                        pd.GraphElement[id].Offset(new Point(pd.GraphElement[id].LeftD, pd.GraphElement[id].TopD), new Point(pd.GraphElement[id].LeftD, pd.GraphElement[id].TopD + 1));
                        break;
                    case Direction.Left:
                        pd.GraphElement[id].Offset(new Point(pd.GraphElement[id].LeftD, pd.GraphElement[id].TopD), new Point(pd.GraphElement[id].LeftD - 1, pd.GraphElement[id].TopD));
                        break;
                    case Direction.Right:
                        pd.GraphElement[id].Offset(new Point(pd.GraphElement[id].LeftD, pd.GraphElement[id].TopD), new Point(pd.GraphElement[id].LeftD + 1, pd.GraphElement[id].TopD));
                        break;
                    default:
                        return;
                }
                wfm.SetShapeLocation(pd.GraphElement[id]);
            }

            this.NotifyParentObj(this.m_MultiSelShapeList.ToArray());
            rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray()));
            panel3.Invalidate(rgn);
            rgn.Dispose();
            rgn = null;
        }

        /// <summary>
        /// 设置拖拉生成的临时形状
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isSetLoc"></param>
        private void MoveShape(Keys key, bool isSetLoc)
        {
            // Repaints the pre-gesture ids and the current selection. A single element goes
            // through MoveSingleShape, which also receives the grabbed part and both points so
            // lines can be reshaped. Anything else goes through MoveMultiShape.
            Region rgn = GetInvalidateRegion(m_PreSelGuids);
            if (m_MoveSingle)
            {
                wfm.MoveSingleShape(ref m_TmpShapeTable, m_MultiSelShapeList[0], key, new Object[] { m_CL, m_SrcPoint, m_DstPoint }, isSetLoc);
            }
            else
            {
                wfm.MoveMultiShape(m_TmpShapeTable, isSetLoc);
            }

            this.NotifyParentObj(this.m_MultiSelShapeList.ToArray());
            rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray()));
            panel3.Invalidate(rgn);
            rgn.Dispose();
            rgn = null;
        }

        private void NotifyParentObj(Guid[] ids)
        {
            // Empty selection sends null, one element sends that node or shape with its Name, and
            // several send an object[] with an empty message. Node objects are preferred over
            // their drawn elements.
            if (ids.Length == 0)
            {
                OnSelectedShapeChanged(null, "");
            }
            else
            {
                Guid id;
                string name;
                if (ids.Length == 1)
                {
                    id = ids[0];
                    name = "";
                    if (pd.GraphNode.ContainsKey(id))
                    {
                        name = pd.GraphNode[id].Name;
                        OnSelectedShapeChanged(pd.GraphNode[id], name);
                    }
                    else
                    {
                        name = pd.GraphElement[id].Name;
                        OnSelectedShapeChanged(pd.GraphElement[id], name);
                    }
                }
                else
                {
                    List<Object> childObjList = new List<Object>();
                    foreach (Guid mid in ids)
                    {
                        if (pd.GraphNode.ContainsKey(mid))
                        {
                            childObjList.Add(pd.GraphNode[mid]);
                        }
                        else
                        {
                            childObjList.Add(pd.GraphElement[mid]);
                        }
                    }
                    OnSelectedShapeChanged(childObjList.ToArray(), "");
                }
            }
        }

        /// <summary>
        /// 使用鼠标滚轮进行上下移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PanelMouseWheel(object sender, MouseEventArgs e)
        {
            // Steps are 10 pixels per scroll line. For example, one notch up (Delta 120) with 3
            // lines scrolls by -120*3*10/120 = -30. The value is clamped to 0 going up, or to
            // Maximum going down.
            int vV = 0;
            int i = 0;
            vV = this.panel2.VerticalScroll.Value + ((-e.Delta) * System.Windows.Forms.SystemInformation.MouseWheelScrollLines * 10) / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta;
            if (e.Delta > 0)
            {
                if (vV < 0)
                {
                    vV = 0;
                }
            }

            else if (vV > this.panel2.VerticalScroll.Maximum)
            {
                vV = this.panel2.VerticalScroll.Maximum;
            }
            this.panel2.VerticalScroll.Value = vV;
            // The value is reassigned until it reads back as requested, at most ten more times.
            while (this.panel2.VerticalScroll.Value != vV && i < 10)
            {
                this.panel2.VerticalScroll.Value = vV;
                i++;
            }
            // Only the vertical ruler and the free-send icon need realigning, because wheel
            // scrolling is vertical only.
            this.rulerV.Top = this.panel4.Top + 22;
            pictureBox1.Top = this.panel2.VerticalScroll.Value;
        }

        private void PasteShape(List<Guid> PasteShapeList, bool isDelBase)
        {
            // Same clipboard format and 10-unit offset as Ctrl+V. Elements are cloned, pasted
            // through the manager, and the undo snapshot is pushed before anything changes.
            IDataObject iData = Clipboard.GetDataObject();
            if (iData != null && iData.GetDataPresent(typeof(List<Object>)))
            {
                List<object> objLst = (List<object>)iData.GetData(typeof(List<Object>));
                pd.Push();

                Point pBase = new Point(0, 0);
                Point offset = new Point(10, 10);
                Dictionary<Guid, WorkFlowDefinition.BaseShape> cppt = new Dictionary<Guid, WorkFlowDefinition.BaseShape>();
                foreach (Object o in objLst)
                {
                    if (o is WorkFlowDefinition.BaseShape)
                    {
                        WorkFlowDefinition.BaseShape bs = (o as WorkFlowDefinition.BaseShape).Clone();
                        bs.Offset(pBase, offset, WorkFlowDefinition.OffsetMode.Forward);
                        cppt.Add((o as WorkFlowDefinition.BaseShape).NodeID, bs);
                    }
                }
                if (cppt.Count > 0)
                {
                    wfm.PasteShape(cppt, false);
                }
                cppt.Clear();
                objLst.Clear();
            }
        }

        /// <summary>
        /// 重做
        /// </summary>
        private void RedoOperate()
        {
            // The selection and drag state are dropped before redoing, because restored ids may
            // differ. Afterwards the canvas becomes the reported subject.
            m_MultiSelShapeList.Clear();
            m_TmpShapeTable.Clear();
            m_ClickGuid = Guid.Empty;
            m_CanMove = false;
            wfm.Redo();
            OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
        }

        /// <summary>
        /// 事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="guid"></param>
        /// <param name="eDrawMode"></param>
        private void RedrawShape(object sender, Guid guid, WorkFlowDefinition.EmisDrawMode eDrawMode)
        {
            // The redrawn element is added to the selection, never removed from it. Both the
            // pre-selection and the selection are repainted.
            if (!m_MultiSelShapeList.Contains(guid))
            {
                m_MultiSelShapeList.Add(guid);
            }
            this.NotifyParentObj(this.m_MultiSelShapeList.ToArray());
            panel3.Invalidate(GetInvalidateRegion());
        }

        /// <summary>
        /// 绘制流程图
        /// </summary>
        /// <param name="G"></param>
        private void DrawFlowChart(Graphics G)
        {
            // Clears to the panel colour, then draws the history watermark, the background image
            // and each element. Any exception ends the frame silently, with whatever was already
            // drawn.
            try
            {
                G.SmoothingMode = SmoothingMode.HighQuality;
                G.Clear(panel3.BackColor); // 清楚上次的结果
                
                if (m_IsHistory)
                {
                    string strHistoryLabel = "历史版本";
                    // The watermark text is read from the first selected history row; with no row
                    // selected the plain label is used.
                    if (listView1.SelectedItems.Count > 0 && listView1.SelectedItems[0].Tag != null)
                    {
                        // The watermark shows the operator, submit time and description of the
                        // first selected history row.
                        strHistoryLabel = "提交人:" + (listView1.SelectedItems[0].Tag as DataRow)["Operator"].ToString() + Environment.NewLine;
                        strHistoryLabel += " 提交时间:" + (listView1.SelectedItems[0].Tag as DataRow)["SysDate"].ToString() + Environment.NewLine;
                        strHistoryLabel += " 注释:" + (listView1.SelectedItems[0].Tag as DataRow)["Description"].ToString();
                    }
                    // The watermark image is rebuilt on every paint and tiled over panel4's area
                    // through a texture brush. Both are disposed when the fill ends.
                    using (System.Drawing.Image wm = this.BuildWatermark(strHistoryLabel))
                    using (TextureBrush tb = new TextureBrush(wm))
                        G.FillRectangle(tb, 0, 0, this.panel4.Width, this.panel4.Height);
                }
               
                //绘制背景
                if (this.panel3.BackgroundImage != null)
                {
                    G.DrawImage(this.panel3.BackgroundImage, new Point(0, 0));
                }

                //如果形状列表中没有数据则直接退出
                if (pd.GraphElement.Count == 0)
                {
                    return;
                }

                // Cross points are computed only when the canvas has IsLineCross set. An empty
                // list is passed otherwise.
                List<WorkFlowDefinition.Line> Lines = new List<WorkFlowDefinition.Line>();
                if (m_DrawCanvas.IsLineCross)
                {
                    foreach (WorkFlowDefinition.BaseShape bs in pd.GraphElement.Values)
                    {
                        if (bs is WorkFlowDefinition.Line)
                        {
                            Lines.Add(bs as WorkFlowDefinition.Line);
                        }
                    }
                }

                //遍历所有形状
                foreach (Guid id in pd.GraphElement.Keys)
                {
                    //只绘制当前形状
                    if (pd.GraphElement[id] != null && pd.GraphElement[id].IntersectsWith(Rectangle.Round(G.ClipBounds)))
                    {
                        // Elements outside the clip bounds are skipped, so partial invalidations
                        // redraw only what they touch. Selected elements are drawn in the selected
                        // style.
                        if (pd.GraphElement[id] is WorkFlowDefinition.Line)
                        {
                            // 如果需要排斥相交线
                            (pd.GraphElement[id] as WorkFlowDefinition.Line).ComputeCrossPoints(Lines);
                        }
                        if (m_MultiSelShapeList.Contains(id))
                        {
                            pd.GraphElement[id].DrawGraph(G, WorkFlowDefinition.EmisDrawMode.EmisSelected);
                        }
                        else
                        {
                            pd.GraphElement[id].DrawGraph(G);
                        }
                    }
                   
                }
                
            }
            catch { }
        }

        /// <summary>
        /// 获取两条线的交叉点
        /// </summary>
        /// <returns></returns>
        private List<WorkFlowDefinition.CrossPoint> GetAllCrossPoints()
        {
            // Collects every line and lets LineTool find all crossings between them.
            List<WorkFlowDefinition.Line> Lines = new List<WorkFlowDefinition.Line>();
            foreach (WorkFlowDefinition.BaseShape bs in pd.GraphElement.Values)
            {
                if (bs is WorkFlowDefinition.Line)
                {
                    Lines.Add(bs as WorkFlowDefinition.Line);
                }
            }
            return WorkFlowDefinition.LineTool.GetCrossPoints(Lines.ToArray());
        }

        /// <summary>
        /// Draws a hop at a crossing: a semicircle in the crossed line's pen, oriented by that
        /// segment's slope. For example, slope 1 gives atan(1)*180/π + 180 = 225°, swept 180°. A
        /// white stroke then erases the segment inside the circle, and the intersecting line's
        /// segment is redrawn.
        /// </summary>
        private void DrawCrossPoint(Graphics g, WorkFlowDefinition.CrossPoint cp, int radius)
        {
            WorkFlowDefinition.Line line = pd.GraphElement[cp.CrossedID] as WorkFlowDefinition.Line;
            Point[] pts = line[cp.CrossedIndex];
            double[] klp = WorkFlowDefinition.LineTool.LineKX(pts[0], pts[1]);
            double jd = Math.Atan(klp[0]) * 180 / Math.PI + 180;
            Pen p = line.GetPen(WorkFlowDefinition.EmisDrawMode.EmisNormal);
            Pen ph_Pen = new Pen(Color.Black);
            ph_Pen.Color = p.Color;
            ph_Pen.DashStyle = p.DashStyle;
            ph_Pen.Width = p.Width;
            g.DrawArc(ph_Pen, new Rectangle(cp.Center.X - radius, cp.Center.Y - radius, radius * 2, radius * 2), Convert.ToSingle(jd), 180);
            PointF[] p1 = WorkFlowDefinition.LineTool.LineCirlePoint(pts[0], pts[1], cp.Center, radius);
            if (p1.Length == 2)
            {
                ph_Pen.Color = Color.White;
                ph_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                ph_Pen.Width = p.Width + 1;
                g.DrawLine(ph_Pen, p1[0], p1[1]);
            }

            WorkFlowDefinition.Line l = pd.GraphElement[cp.IntersectantID] as WorkFlowDefinition.Line;
            pts = l[cp.IntersectantIndex];
            p1 = WorkFlowDefinition.LineTool.LineCirlePoint(pts[0], pts[1], cp.Center, radius);
            PointF[] p2 = WorkFlowDefinition.LineTool.ProjectivePointOfLineSegment(pts[0], pts[1], p1[0], p1[1]);
            if (p2.Length == 2)
            {
                p = l.GetPen(WorkFlowDefinition.EmisDrawMode.EmisNormal);
                ph_Pen.Color = p.Color;
                ph_Pen.DashStyle = p.DashStyle;
                ph_Pen.Width = p.Width;
                g.DrawLine(ph_Pen, p2[0], p2[1]);
            }
            p.Dispose();
            ph_Pen.Dispose();
            p = null;
            ph_Pen = null;
        }

        /// <summary>
        /// 根据指定的参数绘制流程图
        /// </summary>
        /// <param name="w">原始宽</param>
        /// <param name="h">原始高</param>
        /// <param name="scale">放大倍数</param>
        /// <returns></returns>
        private Bitmap DrawFlowChart(int w, int h, float scale)
        {
            // The bitmap is sized to the scaled canvas, and a scale transform is set for the
            // drawing. For example, 800x600 at 1.5 gives 1200x900. Hops are drawn at every
            // crossing when IsLineCross is set.
            Bitmap bitmap = new Bitmap(Convert.ToInt32(w * scale), Convert.ToInt32(h * scale));
            Graphics graph = Graphics.FromImage(bitmap);
            Matrix m = new Matrix();
            m.Scale(scale, scale, MatrixOrder.Append);
            graph.Transform = m;
            graph.SmoothingMode = SmoothingMode.HighQuality;
            graph.Clear(this.panel3.BackColor);
            List<WorkFlowDefinition.Line> Lines = new List<WorkFlowDefinition.Line>();
            if (m_DrawCanvas.IsLineCross)
            {
                foreach (WorkFlowDefinition.BaseShape bs in pd.GraphElement.Values)
                {
                    if (bs is WorkFlowDefinition.Line)
                    {
                        Lines.Add(bs as WorkFlowDefinition.Line);
                    }
                }
            }

            foreach (Guid id in pd.GraphElement.Keys)
            {
                if (pd.GraphElement[id] != null && pd.GraphElement[id].IntersectsWith(Rectangle.Round(graph.ClipBounds)))
                {
                    if (pd.GraphElement[id] is WorkFlowDefinition.Line)
                    {
                        // 如果需要排斥相交线
                        (pd.GraphElement[id] as WorkFlowDefinition.Line).ComputeCrossPoints(Lines);
                    }

                    if (m_MultiSelShapeList.Contains(id))
                    {
                        pd.GraphElement[id].DrawGraph(graph, WorkFlowDefinition.EmisDrawMode.EmisSelected);
                    }
                    else
                    {
                        pd.GraphElement[id].DrawGraph(graph);
                    }
                }
            }

            if (m_DrawCanvas.IsLineCross)
            {
                List<WorkFlowDefinition.CrossPoint> cps = this.GetAllCrossPoints();
                foreach (WorkFlowDefinition.CrossPoint cp in cps)
                {
                    DrawCrossPoint(graph, cp, WorkFlowDefinition.Line.CrossRadius);
                }
            }
            graph.Dispose();
            graph = null;
            return bitmap;
        }

        private void DrawStepIcon(Graphics G, WorkFlowDefinition.BaseShape bs)
        {
            if (bs == null)
            {
                return;
            }
            // Only picture-style shapes get an icon. DrawStyle indexes the configured picture
            // list.
            if (bs.Stepstyle == WorkFlowDefinition.ShapeStyle.Picture)
            {
                int dStyle = bs.DrawStyle;
                if (pd.WfConfig.Pictures[dStyle] != null)
                {
                    Rectangle dRect = bs.GetPictureRectangle();
                    Bitmap b = (Bitmap)pd.WfConfig.Pictures[dStyle].Clone();
                    // Makes the copied picture's default transparent colour transparent; the copy
                    // is disposed after drawing.
                    b.MakeTransparent();
                    G.DrawImage(b, dRect.Location);
                    b.Dispose();
                }
            }
        }

        private void RefreshFlowChart(Graphics G)
        {
            //设置缩放
            Matrix m = new Matrix();
            // Everything DrawFlowChart draws in real coordinates appears scaled on screen.
            m.Scale(m_DrawCanvas.Scale, m_DrawCanvas.Scale, MatrixOrder.Append);
            G.Transform = m;
            DrawFlowChart(G);
        }

        public System.Drawing.Image BuildWatermark(string rMarkText)
        {
            //原图  
            System.Drawing.Image i = global::Layer.Properties.Resources.History;
            // The base image is the History resource. Font sizes from 16 down to 4 are tried until
            // the text is narrower than the image; if none fits, size 4 is used.
            int width = i.Width;
            int height = i.Height;
            Bitmap p = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            p.SetResolution(72, 72);
            Graphics g = Graphics.FromImage(p);
            System.Drawing.Image i2 = global::Layer.Properties.Resources.History;
            int width2 = i2.Width;
            int height2 = i2.Height;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.DrawImage(i, new System.Drawing.Rectangle(0, 0, width, height), 0, 0, width, height, System.Drawing.GraphicsUnit.Pixel);
            int[] sizes = new int[] { 16, 14, 12, 10, 8, 6, 4 };
            System.Drawing.Font crFont = null;
            System.Drawing.SizeF crSize = new System.Drawing.SizeF();
            for (int i1 = 0; i1 < sizes.Length; i1++)
            {
                if (crFont != null)
                    crFont.Dispose();
                crFont = new System.Drawing.Font("arial", sizes[i1], System.Drawing.FontStyle.Bold);
                crSize = g.MeasureString(rMarkText, crFont);
                if ((ushort)crSize.Width < (ushort)width)
                    break;
            }
            // The text sits about 5% above the bottom, centred on x 0, rotated -45°. A dark copy
            // is drawn one pixel offset first as a shadow.
            int yPixlesFromBottom = (int)(height * .05);
            float yPosFromBottom = height - yPixlesFromBottom - crSize.Height / 2;
            float xCenterOfImg = 0;
            System.Drawing.StringFormat StrFormat = new System.Drawing.StringFormat();
            StrFormat.Alignment = System.Drawing.StringAlignment.Center;
            System.Drawing.SolidBrush semiTransBrush2 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(153, 0, 0, 0));
            g.RotateTransform(-45);
            g.DrawString(rMarkText, crFont, semiTransBrush2, new PointF(xCenterOfImg + 1, yPosFromBottom + 1), StrFormat);
            System.Drawing.SolidBrush semiTransBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(153, 255, 255, 255));
            g.DrawString(rMarkText, crFont, semiTransBrush, new PointF(xCenterOfImg, yPosFromBottom), StrFormat);
            Bitmap bmPhoto = new Bitmap(p);
            bmPhoto.SetResolution(i.HorizontalResolution, i.VerticalResolution);
            Graphics gbmPhoto = Graphics.FromImage(bmPhoto);
            System.Drawing.Imaging.ImageAttributes ImgAttrib = new System.Drawing.Imaging.ImageAttributes();
            System.Drawing.Imaging.ColorMap RemapGreenPixOpQ =
            new System.Drawing.Imaging.ColorMap();
            // In the overlay, pure green becomes fully transparent. The matrix's fourth diagonal
            // entry scales alpha to 0.3.
            RemapGreenPixOpQ.OldColor = Color.FromArgb(255, 0, 255, 0);
            RemapGreenPixOpQ.NewColor = Color.FromArgb(0, 0, 0, 0);
            System.Drawing.Imaging.ColorMap[] remapTable = { RemapGreenPixOpQ };
            ImgAttrib.SetRemapTable(remapTable, System.Drawing.Imaging.ColorAdjustType.Bitmap);
            float[][] colorMatrixElements ={ 
new float[]{1.0f, 0.0f, 0.0f, 0.0f, 0.0f},  
new float[]{0.0f, 1.0f, 0.0f, 0.0f, 0.0f},  
new float[]{0.0f, 0.0f, 1.0f, 0.0f, 0.0f},  
new float[]{0.0f, 0.0f, 0.0f, 0.3f, 0.0f},  
new float[]{0.0f, 0.0f, 0.0f, 0.0f, 1.0F}  
};
            System.Drawing.Imaging.ColorMatrix wmColorMatrix = new System.Drawing.Imaging.ColorMatrix(colorMatrixElements);
            ImgAttrib.SetColorMatrix(wmColorMatrix,
    System.Drawing.Imaging.ColorMatrixFlag.Default,
    System.Drawing.Imaging.ColorAdjustType.Bitmap);
            // 绘制图像  
            int w = 0, h = 0;
            // Both images are read from the same resource, so the first branch normally applies.
            // For example, a 400x300 image gives w 390, h 390*300/400 = 292, drawn at (0,10).
            if (width <= width2)
            {
                w = width - 10;
                h = w * height2 / width2;
            }
            else if (height <= height2)
            {
                h = height - 10;
                w = h * width2 / height2;
            }
            else
            {
                w = width2;
                h = height2;
            }
            int x, y;
            x = width - w - 10;
            y = 10;
            gbmPhoto.DrawImage(i2, new System.Drawing.Rectangle(x, y, w, h), 0, 0, width2, height2, System.Drawing.GraphicsUnit.Pixel, ImgAttrib);

            i.Dispose();
            i = bmPhoto;
            g.Dispose();
            gbmPhoto.Dispose();
            crFont.Dispose();
            semiTransBrush.Dispose();
            semiTransBrush2.Dispose();
            StrFormat.Dispose();
            ImgAttrib.Dispose();
            p.Dispose();
            // A JPEG copy is written to the temp folder as b.jpg only if that file does not
            // already exist. The caller owns the returned image.
            string markFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "b.jpg");
            if (!System.IO.File.Exists(markFile))
                i.Save(markFile, System.Drawing.Imaging.ImageFormat.Jpeg);
            i2.Dispose(); p = null;
            return i;
        }

        /// <summary>
        /// 绘制临时图形 这个在鼠标移动的时候调用
        /// </summary>
        /// <param name="GG"></param>
        private void RefreshTempChart(Graphics GG)
        {
            // Copies the snapshot, draws the clones in the temporary-move style and stretches the
            // result to panel3's size. The scaled attach-point highlight is then outlined in red,
            // 2 pixels wide.
            if (m_TmpShapeTable == null)
            {
                return;
            }

            if (m_OrgBitmap == null)
            {
                m_OrgBitmap = GenerateOriginalBitmap(this.m_DrawCanvas.Width, this.m_DrawCanvas.Height);
            }

            Bitmap bitmap = (Bitmap)m_OrgBitmap.Clone();
            Graphics G = Graphics.FromImage(bitmap);
            G.SmoothingMode = SmoothingMode.HighQuality;
            foreach (WorkFlowDefinition.BaseShape bs in m_TmpShapeTable.Values)
            {
                bs.DrawGraph(G, WorkFlowDefinition.EmisDrawMode.EmisTempMove);
            }
            GG.DrawImage(bitmap, new Rectangle(new Point(0, 0), new Size(panel3.Width, panel3.Height)));

            Rectangle sRt = this.m_DrawCanvas.RectangleToScale(m_SenRectangle);
            Pen pen = new Pen(Brushes.Red, 2f);
            GG.DrawRectangle(pen, sRt);
            pen.Dispose();

            bitmap.Dispose();
            bitmap = null;
            G.Dispose();
            G = null;
        }

        private Bitmap GenerateOriginalBitmap(int w, int h)
        {
            // Drawn without a scale transform, so the bitmap holds the chart at real coordinates
            // and canvas size.
            Bitmap bitmap = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(bitmap);
            g.SmoothingMode = SmoothingMode.HighQuality;
            DrawFlowChart(g);
            g.Dispose();
            g = null;
            return bitmap;
        }

        private Rectangle GenerateRectangle(Point pt1, Point pt2)
        {
            // Normalises two corners in any order. For example, (50,80) and (20,30) give
            // (20,30,30,50).
            int x = Math.Min(pt1.X, pt2.X);
            int y = Math.Min(pt1.Y, pt2.Y);
            int width = Math.Abs(pt2.X - pt1.X);
            int height = Math.Abs(pt2.Y - pt1.Y);
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// 根据鼠标点选择操作
        /// </summary>
        /// <param name="e"></param>
        /// <param name="key"></param>
        private void SelShapeByPoint(MouseEventArgs e, Keys key)
        {
            // A double left-click on a shape, or a non-left click, leaves the selection unchanged.
            // A click on empty canvas with Ctrl keeps the selection. Without Ctrl the selection is
            // cleared and the canvas becomes the subject.
            Guid guid = FindShape(e.Location); // 找点击的点形状
            if (guid != Guid.Empty)
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (e.Clicks == 2)
                    {
                        return;
                    }
                    ClickShape(guid, key);
                }
            }
            else
            {
                if (key == Keys.Control)
                {
                    return;
                }
                else if (m_MultiSelShapeList.Count > 0)  //画布上没有元素，但是选中列表中有数据
                {
                    // Only the previously selected areas are repainted when the selection is
                    // cleared.
                    Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());   //多个选装对象的占用的区域  世界坐标
                    m_MultiSelShapeList.Clear(); //将选择列表清空
                    OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
                    panel3.Invalidate(rgn);
                    rgn.Dispose(); 
                    rgn = null;
                }
                else
                {
                    m_MultiSelShapeList.Clear();
                    OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
                }
            }
        }

        private void SelShapeByRect(Rectangle srnRect)
        {
            // A band that was never drawn selects nothing.
            if (srnRect == Rectangle.Empty)
            {
                return;
            }

            int pLast = m_MultiSelShapeList.Count;
            // Ctrl adds the band's elements to the selection instead of replacing it.
            if (ModifierKeys != Keys.Control)
            {
                m_MultiSelShapeList.Clear();
            }

            foreach (WorkFlowDefinition.BaseShape bs in pd.GraphElement.Values)
            {
                // Only elements lying fully inside the band are selected, checked by comparing the
                // intersection with their bounds.
                if (Rectangle.Intersect(srnRect, bs.ShapeRealBounds) == bs.ShapeRealBounds)
                {
                    if (!m_MultiSelShapeList.Contains(bs.NodeID))
                    {
                        m_MultiSelShapeList.Add(bs.NodeID);
                    }
                }
            }

            int cLast = m_MultiSelShapeList.Count;
            if (cLast == 0)
            {
                OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
            }
            else
            {
                NotifyParentObj(m_MultiSelShapeList.ToArray());
            }

            // The band area, widened by 2 pixels to cover its outline, is repainted. When a
            // selection existed before, its old area is repainted too.
            Rectangle rc = m_DrawCanvas.RectangleToScale(m_SelRectangle);
            if (pLast == 0)
            {
                panel3.Invalidate(Rectangle.Inflate(rc, 2, 2));
            }
            else
            {                
                Region rgn = GetInvalidateRegion(m_PreSelGuids);
                rgn.Union(Rectangle.Inflate(rc, 2, 2));
                panel3.Invalidate(rgn);
                rgn.Dispose();
                rgn = null;
            }
        }

        /// <summary>
        /// 撤消
        /// </summary>
        private void UndoOperate()
        {
            // The selection and drag state are dropped before undoing, for the same reason as
            // RedoOperate.
            m_MultiSelShapeList.Clear();
            m_TmpShapeTable.Clear();
            m_ClickGuid = Guid.Empty;
            m_CanMove = false;
            wfm.Undo();
            OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
        }

        private void AlignCenterShapes(List<Guid> listAlignShapes, int orientation)
        {
            // The old areas are captured before aligning and the new ones after, so both are
            // repainted.
            Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());
            wfm.AlignCenterShapes(listAlignShapes, orientation);
            rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray()));    
            panel3.Invalidate(rgn);
        }

        private void AlignEquidistantShapes(List<Guid> listAlignShapes, int orientation)
        {
            Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());
            wfm.AlignEquidistantShapes(listAlignShapes, orientation);
            rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray()));    
            panel3.Invalidate(rgn);
        }

        private void AlignInequidistantShapes(List<Guid> listAlignShapes, int orientation, int mode)
        {
            Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());
            wfm.AlignInequidistantShapes(listAlignShapes, orientation, mode);            
            rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray()));    
            panel3.Invalidate(rgn);
        }

        private void ZoomOutDrawCanvas()
        {
            // For example, an 800x600 canvas grows to 1000x800.
            Size sz = this.m_DrawCanvas.Size;
            this.m_DrawCanvas.Size = new Size(sz.Width + 200, sz.Height + 200);
        }

        private void ZoomInDrawCanvas()
        {
            Size sz = this.m_DrawCanvas.Size;
            // For example, 800x600 shrinks to 720x540. Each step rounds to whole units.
            int iWidth = Convert.ToInt32(sz.Width * 0.9);
            int iHeigth = Convert.ToInt32(sz.Height * 0.9);
            this.m_DrawCanvas.Size = new Size(iWidth, iHeigth);
        }

        /// <summary>
        /// 显示上下文菜单
        /// </summary>
        /// <param name="p">鼠标点</param>
        private void ShowContextMenu(Point p)
        {
            // Undo and Redo are enabled from the model's stacks each time the menu opens.
            if (pd.IsStackEmpty(WorkFlowDefinition.StackType.Undo))
            {
                contextMenuStrip1.Items["UndoMenuItem"].Enabled = false;
            }
            else
            {
                contextMenuStrip1.Items["UndoMenuItem"].Enabled = true;
            }

            if (pd.IsStackEmpty(WorkFlowDefinition.StackType.Redo))
            {
                contextMenuStrip1.Items["RedoMenuItem"].Enabled = false;
            }
            else
            {
                contextMenuStrip1.Items["RedoMenuItem"].Enabled = true;
            }

            ToolStripDropDownItem hMenu = contextMenuStrip1.Items["HorizontalDistantMenuItem"] as ToolStripDropDownItem;
            ToolStripDropDownItem vMenu = contextMenuStrip1.Items["VerticalDistantMenuItem"] as ToolStripDropDownItem;

            // Centring and spacing need more than one non-line element. Lines are not counted (see
            // GetSelShapeCount).
            if (this.GetSelShapeCount(this.m_MultiSelShapeList) > 1)
            {
                contextMenuStrip1.Items["ComponetSettingMenuItem"].Enabled = false;
                contextMenuStrip1.Items["CopyMenuItem"].Enabled = true;
                contextMenuStrip1.Items["DeleteMenuItem"].Enabled = true;
                contextMenuStrip1.Items["CenteredVerticalMenuItem"].Enabled = true;
                contextMenuStrip1.Items["CenteredHorizontalMenuItem"].Enabled = true;
                hMenu.DropDownItems["HorizontalEquidistantMenuItem"].Enabled = true;
                hMenu.DropDownItems["HorizontalIncreaseMenuItem"].Enabled = true;
                hMenu.DropDownItems["HorizontalDegressMenuItem"].Enabled = true;
                vMenu.DropDownItems["VerticalEquidistantMenuItem"].Enabled = true;
                vMenu.DropDownItems["VerticalIncreaseMenuItem"].Enabled = true;
                vMenu.DropDownItems["VerticalDegressMenuItem"].Enabled = true;
            }
            else
            {
                contextMenuStrip1.Items["CenteredVerticalMenuItem"].Enabled = false;
                contextMenuStrip1.Items["CenteredHorizontalMenuItem"].Enabled = false;
                hMenu.DropDownItems["HorizontalEquidistantMenuItem"].Enabled = false;
                hMenu.DropDownItems["HorizontalIncreaseMenuItem"].Enabled = false;
                hMenu.DropDownItems["HorizontalDegressMenuItem"].Enabled = false;
                vMenu.DropDownItems["VerticalEquidistantMenuItem"].Enabled = false;
                vMenu.DropDownItems["VerticalIncreaseMenuItem"].Enabled = false;
                vMenu.DropDownItems["VerticalDegressMenuItem"].Enabled = false;
                if (this.m_MultiSelShapeList.Count == 0)
                {
                    contextMenuStrip1.Items["ComponetSettingMenuItem"].Enabled = false;
                    contextMenuStrip1.Items["CopyMenuItem"].Enabled = false;
                    contextMenuStrip1.Items["DeleteMenuItem"].Enabled = false;
                }
                else
                {
                    // With a single element, component settings are offered only for a real node
                    // that is not a free-send step.
                    if (pd.GraphNode.ContainsKey(this.m_MultiSelShapeList[0]) && pd.GraphNode[this.m_MultiSelShapeList[0]] is WorkFlowDefinition.RealNode
                        && pd.GraphNode[this.m_MultiSelShapeList[0]].StepType != WorkFlowDefinition.NodeType.FreeSend)
                    {
                        contextMenuStrip1.Items["ComponetSettingMenuItem"].Enabled = true;
                    }
                    else
                    {
                        contextMenuStrip1.Items["ComponetSettingMenuItem"].Enabled = false;
                    }
                    contextMenuStrip1.Items["CopyMenuItem"].Enabled = true;
                    contextMenuStrip1.Items["DeleteMenuItem"].Enabled = true;
                }
            }
            IDataObject iData = Clipboard.GetDataObject();
            if (iData != null && iData.GetDataPresent(typeof(List<Object>)))
            {
                List<object> objLst = (List<object>)iData.GetData(typeof(List<Object>));
                // Paste is enabled only when the clipboard list's first entry is a Shape. Ctrl+V
                // does not apply this check.
                if (objLst.Count > 0 && objLst[0] is WorkFlowDefinition.Shape)
                {
                    contextMenuStrip1.Items["PasteMenuItem"].Enabled = true;
                }
                else
                {
                    contextMenuStrip1.Items["PasteMenuItem"].Enabled = false;
                }
            }
            else
            {
                contextMenuStrip1.Items["PasteMenuItem"].Enabled = false;
            }
            contextMenuStrip1.Show(panel3, p);
        }

        private int GetSelShapeCount(List<Guid> selShapeList)
        {
            // Counts selected elements that are not lines. Each id is looked up in GraphElement.
            if (selShapeList.Count == 0)
            {
                return 0;
            }
            int result = 0;
            foreach (Guid id in selShapeList)
            {
                if (pd.GraphElement[id].Stepstyle != WorkFlowDefinition.ShapeStyle.Line)
                {
                    result += 1;
                }
            }
            return result;
        }

        #region 绘图所需要的接口

        /// <summary>
        /// 按照画布的大小设置
        /// </summary>
        private void AdjustDrawCanvas()
        {
            // The panels are sized for the scaled canvas plus the canvas's X/Y margin on both
            // sides. For example, 800x600 at 1.25 gives a canvas of 1000x750. Layout is suspended
            // meanwhile.
            int w = System.Convert.ToInt32(m_DrawCanvas.Width * m_DrawCanvas.Scale);
            int h = System.Convert.ToInt32(m_DrawCanvas.Height * m_DrawCanvas.Scale);
            Size dSz = new Size(w, h);

            this.SuspendLayout();

            this.panel2.Width = dSz.Width + this.m_DrawCanvas.X * 2;
            this.panel2.Height = dSz.Height + this.m_DrawCanvas.Y * 2;
            this.panel4.Width = dSz.Width + this.m_DrawCanvas.X * 2;
            this.panel4.Height = dSz.Height + this.m_DrawCanvas.Y * 2;
            this.panel3.Top = m_DrawCanvas.Top;
            this.panel3.Left = m_DrawCanvas.Left;
            this.panel3.Width = dSz.Width;
            this.panel3.Height = dSz.Height;
            // Each ruler spans the canvas plus its offset from the panel edge.
            this.rulerH.Width = panel3.Width + panel3.Left;
            this.rulerV.Height = panel3.Height + panel3.Top;
            this.Width = panel2.Width - panel2.Left;
            this.Height = panel2.Height - panel2.Top;

            this.ResumeLayout(true);
                        
            // The ruler start is divided by the scale. For example, at 2.0 the rulers start at
            // -0.2 instead of -0.4.
            this.rulerH.ZoomFactor = this.m_DrawCanvas.Scale;
            this.rulerH.StartValue = -0.4 / this.m_DrawCanvas.Scale;
            this.rulerV.ZoomFactor = this.m_DrawCanvas.Scale;
            this.rulerV.StartValue = -0.4 / this.m_DrawCanvas.Scale;
        }

        private object GetMultiSelShapes()
        {
            // Ids found neither as nodes nor as elements are skipped. Returns null for none, the
            // object for one, and an array for several.
            List<Object> childObjList = new List<Object>();
            foreach (Guid id in m_MultiSelShapeList)
            {
                if (this.pd.GraphNode.ContainsKey(id))
                {
                    childObjList.Add(pd.GraphNode[id]);
                }
                else if (this.pd.GraphElement.ContainsKey(id))
                {
                    childObjList.Add(pd.GraphElement[id]);
                }
            }

            if (childObjList.Count > 0)
            {
                if (childObjList.Count > 1)
                {
                    return childObjList.ToArray();
                }
                else
                {
                    return childObjList[0];
                }
            }
            return null;
        }

        private void SetMultiSelShapes(object selObj)
        {
            // The old area is captured before clearing. An array of nodes or shapes, or a single
            // one, becomes the new selection; other objects are ignored.
            Region rgn = GetInvalidateRegion(m_MultiSelShapeList.ToArray());
            //清空，准备放置新数据
            m_MultiSelShapeList.Clear();
            if (selObj != null)
            {
                if (selObj is ICollection)  // 如果是集合的话
                {
                    foreach (Object childObj in (object[])selObj)
                    {
                        if (childObj is WorkFlowDefinition.Node)
                        {
                            m_MultiSelShapeList.Add((childObj as WorkFlowDefinition.Node).NodeID);
                        }
                        else if (childObj is WorkFlowDefinition.BaseShape)
                        {
                            m_MultiSelShapeList.Add((childObj as WorkFlowDefinition.BaseShape).NodeID);
                        }
                    }
                }
                else if (selObj is WorkFlowDefinition.Node)  // 如果是节点
                {
                    m_MultiSelShapeList.Add((selObj as WorkFlowDefinition.Node).NodeID);
                }
                else if (selObj is WorkFlowDefinition.BaseShape)
                {
                    m_MultiSelShapeList.Add((selObj as WorkFlowDefinition.BaseShape).NodeID);
                }
            }
            rgn.Union(GetInvalidateRegion(m_MultiSelShapeList.ToArray())); 
            panel3.Invalidate(rgn);
        }
        #endregion

        #region 历史版本
        private void HistoryGrid_Click(object sender, EventArgs e)
        {
            // The version list is fetched and loaded into the list view only once. Later clicks
            // just show the panel again.
            if (dt_AllVersion == null)
            {
                dt_AllVersion = pd.GetAllVersion(this.m_ywID.ToString());
                //将查询出的数据集连接到listView
                InitListView();
            }
            // The panel is placed just below the bottom edge and raised a pixel at a time until
            // its 100-pixel height is fully inside the control.
            panel5.Top = this.ClientSize.Height;
            panel5.Left = 0;
            panel5.Width = this.ClientSize.Width;
            panel5.Height = 100;
            panel5.Visible = true;
            while (panel5.Top > this.ClientSize.Height - panel5.Height)
            {
                panel5.Top = panel5.Top - 1;
            }
        }

        private void panel6_Paint(object sender, PaintEventArgs e)
        {
            // Draws a small filled black downward triangle near the right end of the header, used
            // as the close control.
            Point[] curvePoints = new Point[3];
            curvePoints[0] = new Point((sender as System.Windows.Forms.Panel).Left + (sender as System.Windows.Forms.Panel).Width - 26, (sender as System.Windows.Forms.Panel).Top + 6);
            curvePoints[1] = new Point((sender as System.Windows.Forms.Panel).Left + (sender as System.Windows.Forms.Panel).Width - 16, (sender as System.Windows.Forms.Panel).Top + 6);
            curvePoints[2] = new Point((sender as System.Windows.Forms.Panel).Left + (sender as System.Windows.Forms.Panel).Width - 21, (sender as System.Windows.Forms.Panel).Top + (sender as System.Windows.Forms.Panel).Height - 6);

            e.Graphics.DrawPolygon(new Pen(new SolidBrush(Color.Black)), curvePoints);
            e.Graphics.FillPolygon(new SolidBrush(Color.Black), curvePoints);
        }

        private void panel6_Click(object sender, EventArgs e)
        {
            Point curPos = Control.MousePosition;
            curPos = (sender as System.Windows.Forms.Panel).PointToClient(curPos);
            // Hit-tests a 10x6 area at the triangle's top. Clicks elsewhere on the header do
            // nothing. Closing lowers the panel out of view, hides it and returns focus to the
            // canvas.
            Region rgHiddenIconRect = new Region(new Rectangle(new Point((sender as System.Windows.Forms.Panel).Left + (sender as System.Windows.Forms.Panel).Width - 26, (sender as System.Windows.Forms.Panel).Top + 6), new Size(10, 6)));
            if (rgHiddenIconRect.IsVisible(curPos))
            {
                while (panel5.Top < this.ClientSize.Height)
                {
                    panel5.Top = panel5.Top + 1;
                }
                panel5.Visible = false;
                panel3.Focus();
            }
        }

        private void InitListView()
        {
            ListViewItem lvi;
            foreach (DataRow dr in dt_AllVersion.Rows)
            {
                lvi = new ListViewItem();
                // Columns show operator, date, a check mark for the version in use, and
                // description. Each item keeps its DataRow in Tag, and the list's own Tag is
                // reused as a flag.
                lvi.Text = dr["Operator"].ToString();
                lvi.SubItems.Add(dr["sysdate"].ToString());
                lvi.SubItems.Add(dr["inuse"].ToString().ToLower() == "true" ? "√" : "");
                lvi.SubItems.Add(dr["description"].ToString());
                lvi.Tag = dr;
                listView1.Items.Add(lvi);
            }
            listView1.Tag = false;
        }

        private void listView1_ItemActivate(object sender, EventArgs e)
        {
            LookHistory();
        }

        private void LookHistory()
        {
            // One viewer is reused and only recreated after it has been disposed. Its selection
            // changes are relayed to this control's host.
            if (m_showhistory == null || m_showhistory.IsDisposed)
            {
                m_showhistory = new ShowHistory.ShowHistory();
                m_showhistory.SelectedShapeChanged += new ShowHistory.ShowHistory.SelectedShapeChanged_HistoryEventHandler(m_showhistory_SelectedShapeChanged);
                m_showhistory.Components = pd.YwComponents;
                this.Controls.Add(m_showhistory);
            }
            // Shows the first selected history row in the viewer.
            m_showhistory.DataSource = listView1.SelectedItems[0].Tag as DataRow;
            m_showhistory.Visible = true;
            m_showhistory.Location = new Point(100, 100);
            m_showhistory.BringToFront();
        }

        private void m_showhistory_SelectedShapeChanged(object sender, object selObj, string msg)
        {
            OnSelectedShapeChanged(selObj, msg);
        }


        private void listView1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The flag records whether the right press hit an item, so the history menu opens
                // on release only over an item.
                listView1.Tag = listView1.GetItemAt(e.X, e.Y) != null;
            }
        }

        private void listView1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if ((bool)listView1.Tag)
                {
                    this.contextMenuStrip2.Show(listView1, e.Location);
                }
            }
        }
        private void LookHistoryItem_Click(object sender, EventArgs e)
        {
            LookHistory();
        }

        private void OpenHistoryItem_Click(object sender, EventArgs e)
        {
            // The flag is set before loading so the canvas paints the history watermark. The
            // selection is cleared and the canvas reported.
            m_IsHistory = true;
            this.pd.LoadFromDb((listView1.SelectedItems[0].Tag as DataRow)["VersionID"].ToString());
            m_MultiSelShapeList.Clear();
            OnSelectedShapeChanged(m_DrawCanvas, m_DrawCanvas.Name);
        }

        private void UseItem_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("是否替换为应用版本", "系统提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.Yes)
            {
                // A return value of 0 from ReplaceFlowVer is reported as success. Any other value
                // shows the generic error message.
                if (pd.ReplaceFlowVer((listView1.SelectedItems[0].Tag as DataRow)["VersionID"].ToString()) == 0)
                {
                    MessageBox.Show("替换成功");
                }
                else
                {
                    MessageBox.Show("发生未知错误");
                }
            }
        }

        private void Export2Visio_Click(object sender, EventArgs e)
        {
            ExportToVisio();
        }

        private void IFVision_Click(object sender, EventArgs e)
        {
            ImportFromVisio();
        }
        #endregion

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Opens the free-send editor on the canvas's free-send set, with no editing context.
            FreeSendUiTypeEditor fse = new FreeSendUiTypeEditor();
            fse.EditValue(null, m_DrawCanvas.FreeSet);
        }
    }
}

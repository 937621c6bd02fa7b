/*
 * Holds the state shared by every element drawn on the flow canvas, while subclasses supply the
 * geometry through GetBounds, ShapeRealBounds, ConnectPoints, hit testing, Offset and DrawGraph.
 * Location, Center, LeftD, TopD, Width, Height and ShapeRectBounds are worked out from GetBounds
 * on each read rather than stored. Appearance setters and user edits of DisplayLocation raise
 * PropertyValueChanged with the node ID. The class is serializable, so Clone can copy it through
 * BinaryFormatter, and because the event fields are NonSerialized, copies start with no
 * subscribers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace WorkFlowDefinition
{
    #region 图元基类

    /// <summary>
    /// 图元基类（图形与连线），坐标为画布坐标
    /// </summary>
    [Serializable]
    public abstract class BaseShape
    {
        #region 常量与委托

        /// <summary>
        /// 命中范围（像素）：端点手柄与线身的感应距离，图形边界的外扩
        /// </summary>
        public const int HitRange = 4;

        /// <summary>
        /// 属性更改事件代理
        /// </summary>
        public delegate void PropertyValueChangedEventHandler(object sender, Guid nodeId, string propertyName, object value);

        /// <summary>
        /// 读取属性值事件代理
        /// </summary>
        public delegate object GetPropertyValueEventHandler(object sender, Guid nodeId, string propertyName);

        #endregion

        #region 字段

        /// <summary>
        /// A fresh ID is made per construction, but deserialization does not run this initializer,
        /// so a Clone keeps the source's ID until NodeID is set.
        /// </summary>
        protected Guid m_NodeID = Guid.NewGuid();   //图元ID
        protected string m_Name = string.Empty;     //图元名称
        protected ShapeStyle m_Stepstyle;           //图元格式
        /// <summary>
        /// Holds the toolbox index that the host's toolbox buttons pass as DrawStyle.
        /// </summary>
        protected int m_DrawStyle;                  //模板类型
        protected int m_InCount;                    //入度
        protected int m_OutCount;                   //出度

        protected string m_Text = string.Empty;               //文本
        protected Font m_TextFont = new Font("宋体", 9f);      //文本字体
        protected Color m_TextColor = Color.Black;            //文本颜色
        protected Color m_PenColor = Color.Black;             //线颜色
        protected DashStyle m_PenStyle = DashStyle.Solid;     //线格式
        protected float m_PenWidth = 1f;                      //线宽

        protected Point m_DisplayLocation;        //标尺上的位置
        /// <summary>
        /// Starts true, so the first DisplayLocation set counts as a user change.
        /// </summary>
        protected bool m_IsLocChanged = true;     //下一次设置位置是否为用户修改

        #endregion

        #region 事件

        /// <summary>
        /// 属性更改事件
        /// </summary>
        [field: NonSerialized]
        public event PropertyValueChangedEventHandler PropertyValueChanged;

        /// <summary>
        /// 读取属性值事件
        /// </summary>
        [field: NonSerialized]
        public event GetPropertyValueEventHandler GetPropertyValue;

        /// <summary>
        /// Passes m_NodeID along, so listeners can find the element without holding a reference to
        /// it.
        /// </summary>
        protected void OnPropertyValueChanged(string propertyName, object value)
        {
            if (PropertyValueChanged != null)
            {
                PropertyValueChanged(this, m_NodeID, propertyName, value);
            }
        }

        #endregion

        #region 标识与类型

        [Browsable(false)]
        public Guid NodeID { get { return m_NodeID; } set { m_NodeID = value; } }

        [Category("通用"), DisplayName("名称"), Description("该图元的名称。"), ReadOnly(true)]
        public string Name { get { return m_Name; } set { m_Name = value; } }

        [Browsable(false)]
        public ShapeStyle Stepstyle { get { return m_Stepstyle; } set { m_Stepstyle = value; } }

        /// <summary>
        /// 模板类型（工具箱序号），线为 -1
        /// </summary>
        [Browsable(false)]
        public int DrawStyle { get { return m_DrawStyle; } set { m_DrawStyle = value; } }

        /// <summary>
        /// 入度；对线而言，起点已连接时为 1
        /// </summary>
        [Browsable(false)]
        public int InCount { get { return m_InCount; } set { m_InCount = value; } }

        /// <summary>
        /// 出度；对线而言，终点已连接时为 1
        /// </summary>
        [Browsable(false)]
        public int OutCount { get { return m_OutCount; } set { m_OutCount = value; } }

        #endregion

        #region 外观（值改变时引发 PropertyValueChanged）

        [Category("文本"), DisplayName("文本内容"), Description("图元上显示的文本。")]
        public string Text
        {
            get { return m_Text; }
            // The event fires only on a real change; assigning the same text again raises nothing.
            set { if (m_Text != value) { m_Text = value; OnPropertyValueChanged("Text", value); } }
        }

        [Category("文本"), DisplayName("文本字体"), Description("设置或获取文本字体。")]
        public Font TextFont
        {
            get { return m_TextFont; }
            // Font.Equals compares family, size, style and unit. An equal but separate Font
            // therefore leaves the old instance in place and raises nothing.
            set { if (!m_TextFont.Equals(value)) { m_TextFont = value; OnPropertyValueChanged("TextFont", value); } }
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

        #endregion

        #region 几何

        /// <summary>
        /// 图元的几何外框（不含外扩）
        /// </summary>
        protected abstract Rectangle GetBounds();

        /// <summary>
        /// 画布位置：外框左上角
        /// </summary>
        [Browsable(false)]
        public Point Location { get { return GetBounds().Location; } }

        /// <summary>
        /// 标尺上的位置（标尺单位×100）。用户修改时引发 PropertyValueChanged("DisplayLocation")；
        /// 程序设置前先把 IsLocChanged 置为 false。
        /// </summary>
        [Category("位置"), DisplayName("坐标"), Description("图元在标尺上的位置。")]
        public Point DisplayLocation
        {
            get { return m_DisplayLocation; }
            set
            {
                // The flag is read before it is reset, so a false suppresses exactly one set. For
                // example, with IsLocChanged false, setting (5,5) raises nothing and the flag goes
                // back to true, and a later set to (6,6) raises. Setting an unchanged value also
                // resets the flag.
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

        [Browsable(false)]
        public Point Center
        {
            get
            {
                Rectangle r = GetBounds();
                // Integer division rounds down; for example, X 10 and Width 15 give a centre x of
                // 17.
                return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
            }
        }

        [Browsable(false)]
        public int LeftD { get { return GetBounds().Left; } }

        [Browsable(false)]
        public int TopD { get { return GetBounds().Top; } }

        [Browsable(false)]
        public int Width { get { return GetBounds().Width; } }

        [Browsable(false)]
        public int Height { get { return GetBounds().Height; } }

        /// <summary>
        /// 感应区域：外框向四周外扩 HitRange，用于连接判断
        /// </summary>
        [Browsable(false)]
        public Rectangle ShapeRectBounds
        {
            get
            {
                Rectangle r = GetBounds();
                // Grows each side by HitRange; for example, 100×40 at (10,10) becomes 108×48 at
                // (6,6).
                r.Inflate(HitRange, HitRange);
                return r;
            }
        }

        /// <summary>
        /// 绘制所占的区域（含手柄、箭头与文本），用于重绘与框选
        /// </summary>
        [Browsable(false)]
        public abstract Rectangle ShapeRealBounds { get; }

        /// <summary>
        /// 绘制所占的区域
        /// </summary>
        [Browsable(false)]
        public Region ShapeRegion { get { return new Region(ShapeRealBounds); } }

        /// <summary>
        /// 连接点
        /// </summary>
        [Browsable(false)]
        public abstract Point[] ConnectPoints { get; }

        #endregion

        #region 方法

        /// <summary>
        /// 距离指定点最近的连接点序号
        /// </summary>
        public int NearConnectPoint(Point p)
        {
            // Squared distances are taken in long, so large coordinates cannot overflow int. On a
            // tie the earlier point wins, and an empty array returns 0. For example, with points
            // (0,0) and (10,0) and p = (6,1), the distances are 37 and 17, so the result is 1.
            Point[] cps = ConnectPoints;
            int index = 0;
            long best = long.MaxValue;
            for (int i = 0; i < cps.Length; i++)
            {
                long dx = cps[i].X - p.X, dy = cps[i].Y - p.Y;
                if (dx * dx + dy * dy < best)
                {
                    best = dx * dx + dy * dy;
                    index = i;
                }
            }
            return index;
        }

        public abstract bool IsVisible(Point p);

        public abstract CursorLocation GetPointLocation(Point p);

        public bool IntersectsWith(Rectangle rect)
        {
            // This tests the full drawn area, handles and text included, not just the geometric
            // bounds.
            return ShapeRealBounds.IntersectsWith(rect);
        }

        /// <summary>
        /// 图片绘制的位置
        /// </summary>
        public virtual Rectangle GetPictureRectangle()
        {
            // Elements without an image report an empty rectangle.
            return Rectangle.Empty;
        }

        /// <summary>
        /// 深拷贝（不含事件订阅）
        /// </summary>
        public BaseShape Clone()
        {
            // Every serializable object the element refers to is copied as well, so the clone
            // shares no mutable state with the source apart from the identical NodeID value.
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, this);
                ms.Position = 0;
                return (BaseShape)bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// 整体平移
        /// </summary>
        public void Offset(Point src, Point dst)
        {
            // This uses OffsetMode.Normal.
            Offset(src, dst, OffsetMode.Normal);
        }

        public abstract void Offset(Point src, Point dst, OffsetMode mode);

        public void DrawGraph(Graphics g)
        {
            DrawGraph(g, EmisDrawMode.EmisNormal);
        }

        public abstract void DrawGraph(Graphics g, EmisDrawMode mode);

        /// <summary>
        /// 按绘制模式产生画笔，临时移动时为虚线
        /// </summary>
        protected Pen CreatePen(EmisDrawMode mode)
        {
            // A new Pen is created on each call, and disposing it is up to the caller.
            // EmisTempMove overrides PenStyle with a dash.
            Pen p = new Pen(m_PenColor, m_PenWidth);
            p.DashStyle = mode == EmisDrawMode.EmisTempMove ? DashStyle.Dash : m_PenStyle;
            return p;
        }

        #endregion
    }

    #endregion
}

/*
 * Draws flow-step shapes: FillColor builds the fill brush and reports in-place colour edits, and
 * Shape keeps one bounding rectangle drawn as a circle or a rectangle. Anchors, connection points,
 * hit testing and the picture area are all derived from that rectangle, and moving the shape only
 * offsets it. DrawGraph fills and outlines the shape, places text to the right of any picture, and
 * marks the anchors when the shape is selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WorkFlowDefinition
{
    #region 填充色

    /// <summary>
    /// 图形的填充色：自上而下由 BeginColor 渐变到 EndColor，两者相同时为纯色
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FillColor
    {
        private Color m_BeginColor = Color.White;
        private Color m_EndColor = Color.LightSteelBlue;

        /// <summary>
        /// 起始色或结束色被修改（属性表就地修改填充色时，由所属步骤转为它的属性更改）
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Changed;

        [DisplayName("起始色"), Description("填充的起始颜色（上）。")]
        public Color BeginColor { get { return m_BeginColor; } set { m_BeginColor = value; OnChanged(); } }

        [DisplayName("结束色"), Description("填充的结束颜色（下）。")]
        public Color EndColor { get { return m_EndColor; } set { m_EndColor = value; OnChanged(); } }

        /// <summary>
        /// Raised on every set, even when the colour assigned equals the current one.
        /// </summary>
        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 产生填充指定区域的画刷
        /// </summary>
        public Brush CreateBrush(Rectangle rect)
        {
            // A gradient brush needs a non-empty rectangle, so an empty area or equal colours fall
            // back to a solid brush; the caller disposes the brush.
            if (m_BeginColor == m_EndColor || rect.Width <= 0 || rect.Height <= 0)
            {
                return new SolidBrush(m_BeginColor);
            }
            return new LinearGradientBrush(rect, m_BeginColor, m_EndColor, LinearGradientMode.Vertical);
        }

        public override string ToString()
        {
            // Shown in the property grid; with the defaults it reads "White, LightSteelBlue".
            return m_BeginColor.Name + ", " + m_EndColor.Name;
        }
    }

    #endregion

    #region 图形

    /// <summary>
    /// 节点图形：圆（开始、结束）或矩形（步骤、分支、合并）
    /// </summary>
    [Serializable]
    public class Shape : BaseShape
    {
        #region 字段

        /// <summary>
        /// The single geometry source: every point and bound below is computed from it.
        /// </summary>
        private Rectangle m_Rect;           //外框
        private bool m_IsCircle;            //是否为圆
        private FillColor m_GraphColor = new FillColor();
        private StringAlignment m_VerAlignment = StringAlignment.Center;
        private StringAlignment m_HerAlignment = StringAlignment.Center;
        private Size m_PicSize;             //步骤图片大小

        #endregion

        #region 构造

        /// <summary>
        /// The circle flag affects only fill and outline; hit testing and connection points use the
        /// bounding rectangle for both kinds.
        /// </summary>
        public void AddCircle(Rectangle rect)
        {
            m_Rect = rect;
            m_IsCircle = true;
        }

        public void AddRectangle(Rectangle rect)
        {
            m_Rect = rect;
            m_IsCircle = false;
        }

        #endregion

        #region 属性

        [Category("填充"), DisplayName("填充色"), Description("图形的填充颜色。")]
        public FillColor GraphColor
        {
            get { return m_GraphColor; }
            // Compared by reference, so assigning the same FillColor instance raises no change.
            set { if (m_GraphColor != value) { m_GraphColor = value; OnPropertyValueChanged("GraphColor", value); } }
        }

        /// <summary>
        /// Unlike GraphColor, the alignment setters raise no property change.
        /// </summary>
        [Category("文本"), DisplayName("垂直对齐"), Description("文本的垂直对齐方式。")]
        public StringAlignment VerAlignment { get { return m_VerAlignment; } set { m_VerAlignment = value; } }

        [Category("文本"), DisplayName("水平对齐"), Description("文本的水平对齐方式。")]
        public StringAlignment HerAlignment { get { return m_HerAlignment; } set { m_HerAlignment = value; } }

        /// <summary>
        /// 步骤图片的大小；非空时文本排在图片右侧
        /// </summary>
        [Browsable(false)]
        public Size PicSize { get { return m_PicSize; } set { m_PicSize = value; } }

        /// <summary>
        /// 外框上的 8 个锚点，自左上角顺时针：[1] 上边中点，[5] 下边中点
        /// </summary>
        [Browsable(false)]
        public Point[] EndPoints
        {
            // Example: rect (10,20,100,40) gives cx 60, cy 40 and anchors
            // (10,20),(60,20),(110,20),(110,40),(110,60),(60,60),(10,60),(10,40); a new array is
            // built on each read.
            get
            {
                Rectangle r = m_Rect;
                int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
                return new Point[]
                {
                    new Point(r.Left, r.Top), new Point(cx, r.Top), new Point(r.Right, r.Top), new Point(r.Right, cy),
                    new Point(r.Right, r.Bottom), new Point(cx, r.Bottom), new Point(r.Left, r.Bottom), new Point(r.Left, cy)
                };
            }
        }

        /// <summary>
        /// 连接点：[0] 上（输入），[1] 下（输出），[2] 左，[3] 右
        /// </summary>
        public override Point[] ConnectPoints
        {
            get
            {
                Point[] ep = EndPoints;
                // With the same rect this yields top (60,20), bottom (60,60), left (10,40) and
                // right (110,40); Joint.ShapePoint indexes this array.
                return new Point[] { ep[1], ep[5], ep[7], ep[3] };
            }
        }

        public override Rectangle ShapeRealBounds
        {
            get
            {
                Rectangle r = m_Rect;
                // Grows the outline by the hit range plus the pen width rounded up on every side;
                // a 1.5 pen adds 2 pixels beyond HitRange.
                int d = HitRange + (int)Math.Ceiling(m_PenWidth);
                r.Inflate(d, d);
                return r;
            }
        }

        #endregion

        #region 方法

        protected override Rectangle GetBounds()
        {
            return m_Rect;
        }

        public override bool IsVisible(Point p)
        {
            return ShapeRectBounds.Contains(p);
        }

        public override CursorLocation GetPointLocation(Point p)
        {
            return IsVisible(p) ? CursorLocation.MoveShape : CursorLocation.NoPoint;
        }

        public override Rectangle GetPictureRectangle()
        {
            // The picture is inset from the top-left corner by a quarter of the height; a height
            // of 40 places it 10 right and 10 down.
            return new Rectangle(m_Rect.Left + m_Rect.Height / 4, m_Rect.Top + m_Rect.Height / 4, m_PicSize.Width, m_PicSize.Height);
        }

        /// <summary>
        /// 图形只能整体平移
        /// </summary>
        public override void Offset(Point src, Point dst, OffsetMode mode)
        {
            // The mode is ignored and the whole rectangle moves by dst minus src; dragging from
            // (5,5) to (15,8) shifts it by (10,3).
            m_Rect.Offset(dst.X - src.X, dst.Y - src.Y);
        }

        public override void DrawGraph(Graphics g, EmisDrawMode mode)
        {
            using (Pen pen = CreatePen(mode))
            {
                // While the shape is being dragged, only the outline is drawn and the method
                // returns, skipping fill, text and anchor marks.
                if (mode == EmisDrawMode.EmisTempMove)
                {
                    DrawOutline(g, pen);
                    return;
                }
                using (Brush brush = m_GraphColor.CreateBrush(m_Rect))
                {
                    if (m_IsCircle)
                    {
                        g.FillEllipse(brush, m_Rect);
                    }
                    else
                    {
                        g.FillRectangle(brush, m_Rect);
                    }
                }
                DrawOutline(g, pen);
            }

            //文本：有图片时排在图片右侧
            Rectangle tr = m_Rect;
            if (!m_PicSize.IsEmpty)
            {
                int left = GetPictureRectangle().Right + 2;
                // Math.Max stops the text rectangle from getting a negative width when the picture
                // reaches past the right edge.
                tr = Rectangle.FromLTRB(left, tr.Top, Math.Max(left, tr.Right), tr.Bottom);
            }
            using (StringFormat sf = new StringFormat(StringFormatFlags.NoClip))
            using (Brush tb = new SolidBrush(m_TextColor))
            {
                sf.Alignment = m_HerAlignment;
                sf.LineAlignment = m_VerAlignment;
                g.DrawString(m_Text, m_TextFont, tb, tr, sf);
            }

            if (mode == EmisDrawMode.EmisSelected)
            {
                foreach (Point p in EndPoints)
                {
                    // Each anchor gets a 6-by-6 handle centred on it.
                    g.FillRectangle(Brushes.DimGray, p.X - 3, p.Y - 3, 6, 6);
                }
            }
        }

        private void DrawOutline(Graphics g, Pen pen)
        {
            if (m_IsCircle)
            {
                g.DrawEllipse(pen, m_Rect);
            }
            else
            {
                g.DrawRectangle(pen, m_Rect);
            }
        }

        #endregion
    }

    #endregion
}

/*
 * A connector drawn as a polyline with an arrowhead. The point list is its only geometry; bounds,
 * hit testing, dragging and the label position are all derived from it. The label is kept as an
 * offset from the midpoint of the middle segment, so it follows the line. Offset interprets
 * OffsetMode to move the whole line, one end, the body or one bend, and body moves keep connected
 * ends in place. ComputeCrossPoints must run before DrawGraph for hop arcs to appear where this
 * line crosses earlier lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WorkFlowDefinition
{
    #region 连线

    /// <summary>
    /// 连接线：一条折线，终点带箭头
    /// </summary>
    [Serializable]
    public class Line : BaseShape
    {
        #region 字段

        /// <summary>
        /// 跨越弧的半径
        /// </summary>
        public const int CrossRadius = 5;

        /// <summary>
        /// The line must hold at least two points before any getter runs: BeginPoint, EndPoint,
        /// TextAnchor and the indexer read it without checking.
        /// </summary>
        private List<Point> m_Points = new List<Point>();   //折线各点
        /// <summary>
        /// By default the label sits 4 units to the right of the anchor.
        /// </summary>
        private Size m_TextOffset = new Size(4, 0);         //文本相对于中间线段中点的偏移

        /// <summary>
        /// Rebuilt by ComputeCrossPoints. Because it is not serialized, a copy restored from
        /// serialization draws without hops until the crossings are computed again.
        /// </summary>
        [NonSerialized]
        private List<CrossPoint> m_CrossPoints;             //本线需要跨越的交叉点

        #endregion

        #region 属性

        /// <summary>
        /// 折线各点的副本（保存为 EndPoints）
        /// </summary>
        [Browsable(false)]
        public List<Point> Points { get { return new List<Point>(m_Points); } }

        [Category("通用"), DisplayName("起点"), Description("线的起点坐标。")]
        public Point BeginPoint { get { return m_Points[0]; } }

        [Category("通用"), DisplayName("终点"), Description("线的终点坐标。")]
        public Point EndPoint { get { return m_Points[m_Points.Count - 1]; } }

        /// <summary>
        /// 第 i 段线段的两个端点
        /// </summary>
        public Point[] this[int i]
        {
            // Valid i runs from 0 to Count - 2; segment i joins point i to point i + 1.
            get { return new Point[] { m_Points[i], m_Points[i + 1] }; }
        }

        /// <summary>
        /// 文本左上角的位置；随线移动
        /// </summary>
        [Browsable(false)]
        public Point TextLocation
        {
            get { return Point.Add(TextAnchor, m_TextOffset); }
            set
            {
                // Only the offset from the current anchor is stored, so later moves of the middle
                // segment carry the label along. Example: anchor (100,50) and value (110,40) give
                // an offset of (10,-10).
                Point a = TextAnchor;
                m_TextOffset = new Size(value.X - a.X, value.Y - a.Y);
            }
        }

        /// <summary>
        /// 文本区域 "left,top,width,height"
        /// </summary>
        [Browsable(false)]
        public string TextRectangle
        {
            get
            {
                Rectangle r = GetTextRect();
                return r.Left + "," + r.Top + "," + r.Width + "," + r.Height;
            }
        }

        /// <summary>
        /// 连接点：[0] 起点，[1] 终点
        /// </summary>
        public override Point[] ConnectPoints
        {
            get { return new Point[] { BeginPoint, EndPoint }; }
        }

        public override Rectangle ShapeRealBounds
        {
            get
            {
                Rectangle r = GetBounds();
                // The margin covers the hit range, the hop arc radius and an allowance for the pen
                // width. Example: HitRange 4 and pen width 1.5 give d = 4 + 5 + ceil(4.5) = 14.
                int d = HitRange + CrossRadius + (int)Math.Ceiling(m_PenWidth * 3);
                r.Inflate(d, d);
                if (!string.IsNullOrEmpty(m_Text))
                {
                    // The label can lie outside the inflated box, so the union keeps it inside the
                    // reported bounds.
                    r = Rectangle.Union(r, GetTextRect());
                }
                return r;
            }
        }

        /// <summary>
        /// 文本的基准点：中间线段的中点
        /// </summary>
        private Point TextAnchor
        {
            get
            {
                // k is the index of the middle segment: 2 or 3 points give k = 0, and 4 or 5
                // points give k = 1.
                int k = (m_Points.Count - 2) / 2;
                return new Point((m_Points[k].X + m_Points[k + 1].X) / 2, (m_Points[k].Y + m_Points[k + 1].Y) / 2);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 追加一段线段；与上一段首尾相接时只追加终点
        /// </summary>
        public void AddLine(Point p1, Point p2)
        {
            // Skipping a repeated start keeps consecutive segments sharing one vertex. Example:
            // AddLine(A,B) followed by AddLine(B,C) stores A, B, C.
            if (m_Points.Count == 0 || m_Points[m_Points.Count - 1] != p1)
            {
                m_Points.Add(p1);
            }
            m_Points.Add(p2);
        }

        protected override Rectangle GetBounds()
        {
            // Starting from the opposite extremes lets the first point set all four edges.
            int l = int.MaxValue, t = int.MaxValue, r = int.MinValue, b = int.MinValue;
            foreach (Point p in m_Points)
            {
                l = Math.Min(l, p.X); t = Math.Min(t, p.Y);
                r = Math.Max(r, p.X); b = Math.Max(b, p.Y);
            }
            return Rectangle.FromLTRB(l, t, r, b);
        }

        public bool IsInTextRect(Point p)
        {
            // An empty label never matches, and in that case the text is not measured.
            return !string.IsNullOrEmpty(m_Text) && GetTextRect().Contains(p);
        }

        public override bool IsVisible(Point p)
        {
            return GetPointLocation(p) != CursorLocation.NoPoint;
        }

        /// <summary>
        /// 手柄上返回 BeginPoint / EndPoint / PointLocation，线身上返回 LinePoint
        /// </summary>
        public override CursorLocation GetPointLocation(Point p)
        {
            int last = m_Points.Count - 1;
            // Vertex handles are tested before segments, so a click near a bend reports the bend
            // even though it also lies on both adjacent segments.
            for (int i = 0; i <= last; i++)
            {
                if (Math.Abs(m_Points[i].X - p.X) <= HitRange && Math.Abs(m_Points[i].Y - p.Y) <= HitRange)
                {
                    return i == 0 ? CursorLocation.BeginPoint : (i == last ? CursorLocation.EndPoint : CursorLocation.PointLocation);
                }
            }
            for (int i = 0; i < last; i++)
            {
                // The tolerance widens by half the pen width, so a thick line can be hit anywhere
                // on its drawn width.
                if (LineTool.DistanceToSegment(p, m_Points[i], m_Points[i + 1]) <= HitRange + m_PenWidth / 2)
                {
                    return CursorLocation.LinePoint;
                }
            }
            return CursorLocation.NoPoint;
        }

        /// <summary>
        /// 按偏移方式移动（见 OffsetMode）；已连接的端点（InCount / OutCount 为 1）在移动线身时不动
        /// </summary>
        public override void Offset(Point src, Point dst, OffsetMode mode)
        {
            // d is the drag vector used by every mode.
            Size d = new Size(dst.X - src.X, dst.Y - src.Y);
            int last = m_Points.Count - 1;
            switch (mode)
            {
                case OffsetMode.Normal:
                case OffsetMode.Forward:
                    MovePoints(0, last, d);
                    break;
                case OffsetMode.LineFixBeginPoint:
                case OffsetMode.LineFixEndPoint:
                    // Finds the end lying within the hit range of src; if neither end is there,
                    // nothing moves.
                    int i = EndIndexAt(src);
                    if (i < 0)
                    {
                        return;
                    }
                    MovePoints(i, i, d);
                    //Shift：相邻拐点随之移动
                    if (mode == OffsetMode.LineFixBeginPoint && last > 1)
                    {
                        // The start's neighbour is point 1 and the end's neighbour is point last -
                        // 1. A two-point line (last == 1) has no bend to carry, which is why the
                        // guard exists.
                        int n = i == 0 ? 1 : last - 1;
                        MovePoints(n, n, d);
                    }
                    break;
                case OffsetMode.LineFixBeginPointsLength:
                case OffsetMode.LineFixEndPointsLength:
                    // An end stays put when the mode names it or when it is connected (m_InCount
                    // or m_OutCount positive), so dragging the body never pulls a line off its
                    // shapes.
                    bool fixBegin = mode == OffsetMode.LineFixBeginPointsLength || m_InCount > 0;
                    bool fixEnd = mode == OffsetMode.LineFixEndPointsLength || m_OutCount > 0;
                    // A straight line fixed at both ends has no interior point to move, so a bend
                    // is inserted at src and then moved. Example: (0,0)-(100,0) dragged from
                    // (50,0) to (50,30) becomes (0,0)-(50,30)-(100,0).
                    if (fixBegin && fixEnd && last == 1)
                    {
                        //两端都不动的直线：在源点处折出一个拐点
                        m_Points.Insert(1, src);
                        last = 2;
                    }
                    // Moves the inclusive range between the fixed ends; when both ends are free,
                    // every point moves.
                    MovePoints(fixBegin ? 1 : 0, fixEnd ? last - 1 : last, d);
                    break;
                case OffsetMode.LineFixLength:
                    int k = InnerIndexAt(src);
                    // k is -1 when no bend lies under src, including lines with no bends at all,
                    // so k > 0 covers both cases.
                    if (k > 0)
                    {
                        MovePoints(k, k, d);
                    }
                    break;
            }
        }

        /// <summary>
        /// 计算本线与 lines 中排在它前面的线的交叉点，绘制时在这些点上画跨越弧
        /// </summary>
        public void ComputeCrossPoints(List<Line> lines)
        {
            m_CrossPoints = new List<CrossPoint>();
            // Only lines earlier in the list are tested, so each crossing belongs to the later
            // line and is hopped once. If this line is not in the list, IndexOf gives -1 and no
            // crossings are kept.
            int index = lines.IndexOf(this);
            for (int i = 0; i < index; i++)
            {
                m_CrossPoints.AddRange(LineTool.CrossPointsOf(this, lines[i]));
            }
        }

        /// <summary>
        /// 绘制用的画笔：终点带箭头
        /// </summary>
        public Pen GetPen(EmisDrawMode mode)
        {
            Pen p = CreatePen(mode);
            // A filled arrowhead cap goes on each new pen; DrawGraph disposes the pen through its
            // using block.
            p.CustomEndCap = new AdjustableArrowCap(4f, 5f, true);
            return p;
        }

        public override void DrawGraph(Graphics g, EmisDrawMode mode)
        {
            // Temporary drag drawing skips hop arcs, the label and the handles, leaving only the
            // bare path.
            using (GraphicsPath path = BuildPath(mode != EmisDrawMode.EmisTempMove))
            using (Pen pen = GetPen(mode))
            {
                g.DrawPath(pen, path);
            }
            if (mode == EmisDrawMode.EmisTempMove)
            {
                return;
            }
            if (!string.IsNullOrEmpty(m_Text))
            {
                using (Brush tb = new SolidBrush(m_TextColor))
                {
                    g.DrawString(m_Text, m_TextFont, tb, TextLocation);
                }
            }
            if (mode == EmisDrawMode.EmisSelected)
            {
                //已连接的端点为粉红色，其余为绿色
                int last = m_Points.Count - 1;
                for (int i = 0; i <= last; i++)
                {
                    // Only the two ends can be connected, so bends are always drawn green.
                    bool joined = (i == 0 && m_InCount > 0) || (i == last && m_OutCount > 0);
                    g.FillRectangle(joined ? Brushes.DeepPink : Brushes.LimeGreen, m_Points[i].X - 3, m_Points[i].Y - 3, 6, 6);
                }
            }
        }

        /// <summary>
        /// 折线路径，withCross 时在交叉点处画半圆跨越
        /// </summary>
        private GraphicsPath BuildPath(bool withCross)
        {
            GraphicsPath path = new GraphicsPath();
            for (int s = 0; s < m_Points.Count - 1; s++)
            {
                PointF a = m_Points[s], b = m_Points[s + 1];
                List<Point> cs = new List<Point>();
                // Crossings are matched to this segment by CrossedIndex.
                if (withCross && m_CrossPoints != null)
                {
                    foreach (CrossPoint cp in m_CrossPoints)
                    {
                        if (cp.CrossedIndex == s)
                        {
                            cs.Add(cp.Center);
                        }
                    }
                }
                if (cs.Count == 0)
                {
                    path.AddLine(a, b);
                    continue;
                }
                // Sorting by distance from the segment start lets the loop walk along the segment
                // and cut its gaps in order.
                cs.Sort(delegate (Point x, Point y)
                {
                    return LineTool.Distance(a, x).CompareTo(LineTool.Distance(a, y));
                });
                double len = LineTool.Distance(a, b);
                // ux and uy form the unit direction, and each hop removes CrossRadius on both
                // sides of its centre. Example: a = (0,0), b = (100,0) and a crossing at (40,0)
                // draw a line to (35,0), a half circle, then continue from (45,0).
                float ux = (float)((b.X - a.X) / len), uy = (float)((b.Y - a.Y) / len);
                float angle = (float)(Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI);
                PointF cur = a;
                foreach (Point c in cs)
                {
                    path.AddLine(cur, new PointF(c.X - ux * CrossRadius, c.Y - uy * CrossRadius));
                    // The start angle, angle + 180, is where the segment enters the circle, so the
                    // 180-degree sweep ends where the segment leaves it.
                    path.AddArc(c.X - CrossRadius, c.Y - CrossRadius, 2 * CrossRadius, 2 * CrossRadius, angle + 180, 180);
                    cur = new PointF(c.X + ux * CrossRadius, c.Y + uy * CrossRadius);
                }
                path.AddLine(cur, b);
            }
            return path;
        }

        /// <summary>
        /// 文本区域
        /// </summary>
        private Rectangle GetTextRect()
        {
            Size sz;
            // MeasureString needs a Graphics object, so a 1x1 bitmap supplies one without a
            // control. Size.Ceiling rounds the size up to whole units.
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                sz = Size.Ceiling(g.MeasureString(m_Text, m_TextFont));
            }
            return new Rectangle(TextLocation, sz);
        }

        /// <summary>
        /// The range is inclusive; when from &gt; to, nothing moves.
        /// </summary>
        private void MovePoints(int from, int to, Size d)
        {
            for (int i = from; i <= to; i++)
            {
                m_Points[i] = Point.Add(m_Points[i], d);
            }
        }

        /// <summary>
        /// 位于 p 处（手柄范围内）的端点序号，两端都在时取较近者，没有时为 -1
        /// </summary>
        private int EndIndexAt(Point p)
        {
            int last = m_Points.Count - 1;
            // A step of last visits only index 0 and index last. For a two-point line that is
            // index 0, then index 1.
            return NearestIndexAt(p, 0, last, last);
        }

        /// <summary>
        /// 位于 p 处（手柄范围内）的中间拐点序号，没有时为 -1
        /// </summary>
        private int InnerIndexAt(Point p)
        {
            // Scans indices 1 through Count - 2, which is an empty range when the line has no
            // bends.
            return NearestIndexAt(p, 1, m_Points.Count - 2, 1);
        }

        private int NearestIndexAt(Point p, int from, int to, int step)
        {
            int index = -1;
            double best = double.MaxValue;
            for (int i = from; i <= to; i += step)
            {
                double dist = LineTool.Distance(m_Points[i], p);
                // A point must be inside the square hit range and strictly nearer than the current
                // best, so on a tie the earlier index is kept.
                if (Math.Abs(m_Points[i].X - p.X) <= HitRange && Math.Abs(m_Points[i].Y - p.Y) <= HitRange && dist < best)
                {
                    best = dist;
                    index = i;
                }
            }
            return index;
        }

        #endregion
    }

    #endregion
}

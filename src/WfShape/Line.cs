/*
 * Models a flow-chart connector as a polyline whose inherited segment list, shapeList, is the
 * editable geometry. After each edit, RecreateLinePoints rebuilds two views from the path gp:
 * LinePoints, which holds the vertices, and MidPoints, which holds the midpoint of each pair of
 * consecutive vertices. Drawing, hit testing and the selection handles all read those two lists.
 * Offset sends a drag to one of four edits: move the whole line, split a segment, move a vertex,
 * or move the joint between two segments. AddLine and most of these edits then call CoalitionLine,
 * which merges neighbouring segments that run within 10 degrees of each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

namespace WfShape
{
    /// <summary>
    /// 节点联系线
    /// </summary>
    [Serializable]
    public class Line : BaseShape
    {
        /// <summary>
        /// 线上中间点数组。
        /// </summary>
        private List<PointF> LinePoints;

        /// <summary>
        /// 线段中点数组。
        /// </summary>
        private List<PointF> MidPoints;

        /// <summary>
        /// Start arrow cap; built with width and height 0 in both constructors, so the line's start
        /// shows no arrowhead.
        /// </summary>
        System.Drawing.Drawing2D.AdjustableArrowCap m_LineCapb;

        /// <summary>
        /// End arrow cap; built 6 wide and 10 high with filling turned off, so the end shows an
        /// open arrowhead.
        /// </summary>
        System.Drawing.Drawing2D.AdjustableArrowCap m_LineCape;

        /// <summary>
        /// 初始化Line类的实例。
        /// </summary>
        public Line()
        {
            LinePoints = new List<PointF>();
            MidPoints = new List<PointF>();

            m_LineCapb = new System.Drawing.Drawing2D.AdjustableArrowCap(0, 0f);
            m_LineCape = new System.Drawing.Drawing2D.AdjustableArrowCap(6, 10.0f, false);
        }

        /// <summary>
        /// 由另一个对象来初始化Line类的实例。
        /// </summary>
        /// <param name="bShape"></param>
        private Line(BaseShape bShape)
            : base(bShape)
        {
            LinePoints = new List<PointF>();
            MidPoints = new List<PointF>();

            m_LineCapb = new System.Drawing.Drawing2D.AdjustableArrowCap(0, 0f);
            m_LineCape = new System.Drawing.Drawing2D.AdjustableArrowCap(6, 10.0f, false);
        }

        /// <summary>
        /// 线的起点坐标。
        /// </summary>
        [Category("通用"), DisplayName("起点"), Description("线的起点坐标。")]
        public PointF BeginPoint
        {
            // Throws ArgumentOutOfRangeException while LinePoints is empty, for example on a new
            // Line before any segment has been added.
            get { return LinePoints[0]; }
        }

        /// <summary>
        /// 线的终点坐标。
        /// </summary>
        [Category("通用"), DisplayName("终点"), Description("线的终点坐标。")]
        public PointF EndPoint
        {
            // With an empty list the index is -1, so this also throws until the line has points.
            get { return LinePoints[LinePoints.Count - 1]; }
        }

        /// <summary>
        /// 节点绘制的关键点列表。
        /// </summary>
        [Browsable(false)]
        public override List<PointF> EndPoints
        {
            // Returns the live list rather than a copy. RecreateLinePoints swaps in a new list, so
            // a reference kept from here goes stale after the next edit.
            get { return LinePoints; }
        }

        /// <summary>
        /// 额外的关键点列表。
        /// </summary>
        public override List<PointF> ExtraPoints
        {
            get
            {
                // Unlike LinePoints, this list is cleared and refilled in place by
                // RecreateLinePoints, so the same object stays current.
                return MidPoints;
            }
        }

        [Category("位置"), DisplayName("绑定起点"), Description("线的起点是否被绑定。"), ReadOnly(true)]
        public override void AddLine(PointF bp, PointF ep)
        {
            base.AddLine(bp, ep);
            // Merges the new segment with a neighbour if the two run almost the same way, then
            // rebuilds LinePoints and MidPoints.
            CoalitionLine();
        }
        /// <summary>
        /// 克隆当前对象
        /// </summary>
        /// <returns>新的对象</returns>
        public override BaseShape Clone()
        {
            // The private constructor builds fresh lists and caps, and the lines below then
            // replace them with this line's data.
            Line nl = new Line(base.Clone());
            // The clone gets its own copies of the point lists and shares the arrow caps with this
            // line.
            nl.LinePoints = new List<PointF>(LinePoints);
            nl.MidPoints = new List<PointF>(MidPoints);
            nl.m_LineCapb = m_LineCapb;
            nl.m_LineCape = m_LineCape;

            return nl;
        }

        /// <summary>
        /// 绘制节点图形。
        /// </summary>
        /// <param name="G"></param>
        public override void DrawGraph(Graphics G)
        {
            DrawGraph(G, EmisDrawMode.Normal);
        }

        /// <summary>
        /// 绘制节点图形。
        /// </summary>
        /// <param name="G"></param>
        /// <param name="dMode"></param>
        public override void DrawGraph(Graphics G, EmisDrawMode dMode)
        {
            DrawGraphPath();
            // The text is anchored at the centre of the path's bounding box, so it starts there
            // rather than being centred on it.
            RectangleF rc = gp.GetBounds();
            float pX = rc.X + rc.Width / 2;
            float pY = rc.Y + rc.Height / 2;
            if (dMode == EmisDrawMode.Delete)
            {
                // Delete mode paints the bounding box white to erase the text and path, then still
                // draws the outline with the delete-mode pen below.
                G.FillRectangle(Brushes.White, gp.GetBounds());
            }
            else
            {
                SolidBrush brush = new SolidBrush(tColor);
                G.DrawString(m_Text, tFont, brush, pX, pY);
                brush.Dispose();
            }
            // GetPen attaches both arrow caps, so every mode draws the arrowheads; the pen is
            // disposed right after use.
            Pen pen = GetPen(dMode);
            G.DrawPath(pen, gp);
            pen.Dispose();
            switch(dMode)
            {
                case EmisDrawMode.Select:
                    int bi = 0;
                    int ei = EndPoints.Count - 1;
                    // When m_InCount is 1 the first vertex gets a pink handle and the green loop
                    // skips it. For example, with four vertices and both counts at 1, indices 0
                    // and 3 are pink and 1 to 2 are green.
                    if (m_InCount == 1)
                    {
                        G.FillRectangle(Brushes.DeepPink, EndPoints[0].X - 3, EndPoints[0].Y - 3, 6, 6);
                        bi = 1;
                    }
                    if (m_OutCount == 1)
                    {
                        G.FillRectangle(Brushes.DeepPink, EndPoints[ei].X - 3, EndPoints[ei].Y - 3, 6, 6);
                        ei -= 1;
                    }
                    for (int i = bi; i <= ei; i++)
                    {
                        G.FillRectangle(Brushes.LimeGreen, EndPoints[i].X - 3, EndPoints[i].Y - 3, 6, 6);
                    }
                    // Midpoint handles are 4x4 and blue, smaller than the 6x6 vertex handles, and
                    // each handle is centred on its point.
                    for (int i = 0; i < ExtraPoints.Count; i++)
                    {
                        G.FillRectangle(Brushes.Blue, ExtraPoints[i].X - 2, ExtraPoints[i].Y - 2, 4, 4);
                    }
                    break;
            }
        }

        /// <summary>
        /// 用于记录点在节点哪个点上。如果没有位置没有则返回none.
        /// </summary>
        /// <param name="Pt"></param>
        /// <returns></returns>
        public override CursorLocation GetPointLocation(PointF Pt)
        {
            // Vertices are tested before the outline, and the first vertex whose 4x4 box holds Pt
            // wins, so a click near both a vertex and the line counts as the vertex.
            for (int i = 0; i < LinePoints.Count; i++)
            {
                if (CreateRectangleF(LinePoints[i], 4f, 4f).Contains(Pt))
                {
                    if (i == 0) return CursorLocation.LineBeginPoint;
                    else if (i == LinePoints.Count - 1) return CursorLocation.LineEndPoint;
                    else return CursorLocation.LineInnerPoint;
                }
            }
            // The outline test uses a fixed black pen 2 wide, not the drawing pen, so the
            // clickable band stays the same in every draw mode.
            Pen p = new Pen(Color.Black, 2);
            bool onLine = gp.IsOutlineVisible(Pt, p);
            p.Dispose();
            if (onLine)
            {
                return CursorLocation.LineOther;
            }

            return CursorLocation.None;
        }

        /// <summary>
        /// 判断座标Pt是否在节点上。
        /// </summary>
        /// <param name="Pt"></param>
        /// <returns></returns>
        public override bool IsVisible(PointF Pt)
        {
            // Unlike GetPointLocation, this uses the normal drawing pen with its arrow caps for
            // the outline test.
            Pen p = GetPen(EmisDrawMode.Normal);
            bool onLine = gp.IsOutlineVisible(Pt, p);
            p.Dispose();
            if (onLine)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据spf和dpf进行偏移操作
        /// </summary>
        /// <param name="spf"></param>
        /// <param name="dpf"></param>
        public override void Offset(PointF spf, PointF dpf)
        {
            Offset(spf, dpf, OffsetMode.Whole);
        }

        /// <summary>
        /// 根据spf和dpf进行偏移操作
        /// </summary>
        /// <param name="spf"></param>
        /// <param name="dpf"></param>
        public override void Offset(PointF spf, PointF dpf, OffsetMode om)
        {
            // A mode not listed here changes no segment, though the point lists are still rebuilt
            // below.
            switch (om)
            {
                case OffsetMode.Whole:
                    WholeLineOffset(spf, dpf);
                    break;
                case OffsetMode.Fixed:
                    FixedLineOffset(spf, dpf);
                    break;
                case OffsetMode.Point:
                    EndPointOffset(spf, dpf);
                    break;
                case OffsetMode.Part:
                    PartLineOffset(spf, dpf);
                    break;
            }

            // Rebuilds LinePoints and MidPoints after every offset mode; PartLineOffset relies on
            // this because it does not rebuild them itself.
            RecreateLinePoints();
        }

        /// <summary>
        /// 根据绘制模式取得绘图的笔
        /// </summary>
        /// <param name="edm"></param>
        /// <returns></returns>
        private Pen GetPen(EmisDrawMode edm)
        {
            // The caller owns the returned pen and must dispose it, as DrawGraph and IsVisible do.
            Pen p = GetDrawPen(edm);
            p.CustomStartCap = m_LineCapb;
            p.CustomEndCap = m_LineCape;

            return p;
        }

        /// <summary>
        /// 取得指定点的序号
        /// </summary>
        /// <param name="pt">指定点</param>
        /// <param name="pfType">点的类型0:lpoint,1:midpoint</param>
        /// <returns></returns>
        private int GetIndexOfPoint(PointF pt, int pfType)
        {
            // Returns the first index whose 4x4 box holds pt. It returns -1 when no point matches
            // or pfType is neither 0 nor 1.
            switch (pfType)
            {
                case 0:
                    for (int i = 0; i < LinePoints.Count; i++)
                    {
                        if (CreateRectangleF(LinePoints[i], 4f, 4f).Contains(pt))
                        {
                            return i;
                        }
                    }
                    break;
                case 1:
                    for (int i = 0; i < MidPoints.Count; i++)
                    {
                        if (CreateRectangleF(MidPoints[i], 4f, 4f).Contains(pt))
                        {
                            return i;
                        }
                    }
                    break;
            }
            return -1;
        }

        private void RecreateLinePoints()
        {
            //线上各点
            DrawGraphPath();
            // Copies the path's points, so LinePoints always matches whatever gp holds after
            // DrawGraphPath.
            LinePoints = new List<PointF>(gp.PathPoints);

            //线段中点
            MidPoints.Clear();
            // n vertices give n-1 midpoints, and a list of zero or one vertex gives none. For
            // example, (0,0) and (10,4) give (5,2).
            for (int i = 0; i < LinePoints.Count - 1; i++)
            {
                float x, y;
                PointF pt = LinePoints[i];
                x = (pt.X + LinePoints[i + 1].X) / 2;
                y = (pt.Y + LinePoints[i + 1].Y) / 2;
                MidPoints.Add(new PointF(x, y));
            }
        }
        /// <summary>
        /// 创建方形区域函数
        /// </summary>
        /// <param name="cp">中心点</param>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <returns>RectangleF</returns>
        private RectangleF CreateRectangleF(PointF cp, float width, float height)
        {
            // Centres the box on cp. For cp (10,10) and size 4x4 it spans 8 to 12 on each axis,
            // and RectangleF.Contains leaves out the right and bottom edges.
            PointF pt = new PointF(cp.X - width / 2, cp.Y - height / 2);
            return new RectangleF(pt, new SizeF(width, height));
        }

        /// <summary>
        /// 到线上固定的分割。
        /// </summary>
        /// <param name="spf"></param>
        /// <param name="dpf"></param>
        private void FixedLineOffset(PointF spf, PointF dpf)
        {
            int segmentIndex = -1;
            // Picks the first segment passing within 2 units of spf by DistPtoL; if none is that
            // close, the line is left as it is.
            for (int i = 0; i < shapeList.Count; i++)
            {
                float d = DistPtoL(spf, shapeList[i].P1, shapeList[i].P2);
                if (d < 2)
                {
                    //在线上
                    segmentIndex = i;
                    break;
                }
            }
            if (segmentIndex != -1)
            {
                PointF pf1 = shapeList[segmentIndex].P1, pf2 = shapeList[segmentIndex].P2;
                // Splits the hit segment at dpf into P1 to dpf and dpf to P2, in that order. For
                // example, (0,0)-(100,0) dragged to (50,40) becomes (0,0)-(50,40) and
                // (50,40)-(100,0).
                shapeList[segmentIndex] = new Graph(BaseShapeType.Line, dpf, pf2);
                shapeList.Insert(segmentIndex, new Graph(BaseShapeType.Line, pf1, dpf));
                // A bend of under 10 degrees is merged straight back. For example, dragging to
                // (50,1) leaves a single segment from (0,0) to (100,0).
                CoalitionLine();
            }
        }

        /// <summary>
        /// 移动的结果。
        /// </summary>
        /// <param name="spf"></param>
        /// <param name="dpf"></param>
        private void WholeLineOffset(PointF spf, PointF dpf)
        {
            float xo, yo;
            // Every stored point and range is shifted by the same drag vector, dpf minus spf.
            xo = dpf.X - spf.X;
            yo = dpf.Y - spf.Y;

            for (int i = 0; i < shapeList.Count; i++)
            {
                Graph g = shapeList[i];
                // Points and ranges whose IsEmpty is true are left unshifted, so a point lying
                // exactly at (0,0) stays put.
                if (!g.P1.IsEmpty)
                {
                    g.P1 = PointF.Add(g.P1, new SizeF(xo, yo));
                }
                if (!g.P2.IsEmpty)
                {
                    g.P2 = PointF.Add(g.P2, new SizeF(xo, yo));
                }
                if (!g.P3.IsEmpty)
                {
                    g.P3 = PointF.Add(g.P3, new SizeF(xo, yo));
                }
                if (!g.P4.IsEmpty)
                {
                    g.P4 = PointF.Add(g.P4, new SizeF(xo, yo));
                }
                if (!g.Rang.IsEmpty)
                {
                    RectangleF rc = g.Rang;
                    rc.Offset(xo, yo);
                    g.Rang = rc;
                }
                shapeList[i] = g;
            }
            RecreateLinePoints();
        }

        /// <summary>
        /// 线上某个区段的移动。指定点为连续点。
        /// </summary>
        /// <param name="spf"></param>
        /// <param name="dpf"></param>
        private void PartLineOffset(PointF spf, PointF dpf)
        {
            // Only a drag that starts within a vertex's 4x4 box does anything; otherwise the
            // segments are unchanged.
            int pointIndex = GetIndexOfPoint(spf, 0);
            if (pointIndex != -1)
            {
                MultiLineOffset(spf, dpf, pointIndex);
            }
        }
        /// <summary>
        /// 多个连线的移动。
        /// </summary>
        /// <param name="spf"></param>
        /// <param name="dpf"></param>
        /// <param name="pIndex"></param>
        private void MultiLineOffset(PointF spf, PointF dpf, int pIndex)
        {
            // Treats vertex index i as the joint between segments i-1 and i, so index 0 and any
            // index from shapeList.Count up are ignored. For example, with three segments, index 2
            // rewrites segments 1 and 2.
            if (pIndex > 0 && pIndex < shapeList.Count)
            {
                shapeList[pIndex - 1] = new Graph(BaseShapeType.Line, shapeList[pIndex - 1].P1, dpf);
                shapeList[pIndex] = new Graph(BaseShapeType.Line, dpf, shapeList[pIndex].P2);
            }
        }

        /// <summary>
        /// 移动线上某个端点的线段。指定点为不连续点时。
        /// </summary>
        /// <param name="spf"></param>
        /// <param name="dpf"></param>
        private void EndPointOffset(PointF spf, PointF dpf)
        {
            bool isSameP = false;
            PointF pt1, pt2;

            int pointIndex = GetIndexOfPoint(spf, 0);
            if (pointIndex == -1)
            {
                return;
            }
            // The vertex is taken from LinePoints, and segment ends are compared to it exactly, so
            // only ends equal to that path point move.
            PointF vertex = LinePoints[pointIndex];

            for (int i = 0; i < shapeList.Count; i++)
            {
                // Only Line segments are rewritten, and every Line segment with an end at the
                // vertex has that end moved to dpf.
                if (BaseShapeType.Line == shapeList[i].ShapeType)
                {
                    pt1 = shapeList[i].P1;
                    pt2 = shapeList[i].P2;
                    isSameP = false;
                    if (pt1.Equals(vertex))
                    {
                        isSameP = true;
                        pt1 = dpf;
                    }
                    if (pt2.Equals(vertex))
                    {
                        isSameP = true;
                        pt2 = dpf;
                    }
                    if (isSameP)
                    {
                        shapeList[i] = new Graph(BaseShapeType.Line, pt1, pt2);
                    }
                }
            }
            // Moving a vertex can straighten a bend, so close-running segments are merged before
            // the points are rebuilt.
            CoalitionLine();
        }
        /// <summary>
        /// Returns slope and intercept for the line through pB and pE. For example, (0,1) and (2,5)
        /// give slope 2 and intercept 1.
        /// </summary>
        private float[] LineKX(PointF pB, PointF pE)
        {
            //k[0]系数,k[1]截距;
            float[] k = new float[2];
            k[0] = 0; k[1] = 0;
            if (pB.X != pE.X)
            {
                k[0] = (pE.Y - pB.Y) / (pE.X - pB.X);
            }
            else
            {
                //直线与横轴垂直！
                k[0] = 10000;
            }
            k[1] = pB.Y - k[0] * pB.X;
            return k;
        }

        private float DistPtoL(PointF Pos, PointF PB, PointF PE)
        {
            float vc, hc;
            float x = Pos.X, y = Pos.Y;
            float[] k = LineKX(PB, PE);
            // A point outside the segment's box, widened by 2 units, is not on the segment.
            if (!RectangleF.FromLTRB(Math.Min(PB.X, PE.X) - 2, Math.Min(PB.Y, PE.Y) - 2, Math.Max(PB.X, PE.X) + 2, Math.Max(PB.Y, PE.Y) + 2).Contains(Pos))
                return 10000;

            // A horizontal line has no usable horizontal gap, so only the vertical gap to the line
            // counts.
            if (k[0] == 0)
            {
                vc = 10000;
                hc = Math.Abs(y - PB.Y);
            }
            else
                if (k[0] >= 10000)
                {
                    vc = Math.Abs(x - PB.X);
                    hc = 10000;
                }
                else
                {
                    // Takes the smaller of the horizontal and vertical gaps to the line through PB
                    // and PE rather than the perpendicular distance. For example, the point (5, 7)
                    // and the line y = x give gaps of 2 and 2, so the distance is 2.
                    vc = Math.Abs(x - ((y - k[1]) / k[0]));
                    hc = Math.Abs(y - (k[0] * x + k[1]));
                }
            return Math.Min(vc, hc);
        }

        /// <summary>
        /// 合并有在同一直线上的线。
        /// </summary>
        private void CoalitionLine()
        {
            // Runs from the last segment back to the first. After segments i-1 and i merge into
            // index i-1, the next pass compares that merged segment with i-2, so a whole run of
            // near-straight segments becomes one.
            for (int i = shapeList.Count - 1; i > 0; i--)
            {
                PointF pf1 = shapeList[i - 1].P1;
                PointF pf2 = shapeList[i - 1].P2;
                PointF pf3 = shapeList[i].P1;
                PointF pf4 = shapeList[i].P2;
                // Converts each segment's direction from radians to degrees, so near-vertical
                // segments running the same way merge whatever the sign of their slopes, and a
                // segment doubling back on its neighbour (180 degrees apart) keeps its bend.
                float ag1 = (float)(Math.Atan2(pf2.Y - pf1.Y, pf2.X - pf1.X) * 57.29577951308232);
                float ag2 = (float)(Math.Atan2(pf4.Y - pf3.Y, pf4.X - pf3.X) * 57.29577951308232);
                float agDiff = Math.Abs(ag1 - ag2);
                // Folds the difference into 0 to 180 degrees. For example, headings of 175 and
                // -178 differ by 353, which folds to 7, so the two segments merge.
                if (agDiff > 180)
                    agDiff = 360 - agDiff;
                if (agDiff < 10)
                {
                    shapeList.RemoveAt(i);
                    shapeList.RemoveAt(i - 1);
                    // The merged segment keeps the first segment's start and the second's end, and
                    // the shared middle point is dropped.
                    shapeList.Insert(i - 1, new Graph(BaseShapeType.Line, pf1, pf4));
                }
            }
            // Rebuilds LinePoints and MidPoints even when nothing merged, so AddLine,
            // FixedLineOffset and EndPointOffset always leave both lists current.
            RecreateLinePoints();
        }
    }
}

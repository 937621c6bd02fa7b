/*
 * Geometry helpers for connectors. CrossPointsOf tests every segment pair of two lines with a
 * parametric intersection. It records each crossing against the first line, which draws the hop,
 * along with the segment index on both lines. GetCrossPoints runs it over every pair so the later
 * line is always the crossed one. The other methods compute point-to-segment distance, line/circle
 * intersection, projection onto a segment and slope-intercept form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace WorkFlowDefinition
{
    #region 交叉点

    /// <summary>
    /// 两条线的交叉点：Crossed 线在此画跨越弧，Intersectant 线直接通过
    /// </summary>
    public class CrossPoint
    {
        public Guid CrossedID { get; set; }
        /// <summary>
        /// Crossed 线上的线段序号
        /// </summary>
        public int CrossedIndex { get; set; }
        public Guid IntersectantID { get; set; }
        /// <summary>
        /// Intersectant 线上的线段序号
        /// </summary>
        public int IntersectantIndex { get; set; }
        /// <summary>
        /// Rounded to whole units from the exact intersection.
        /// </summary>
        public Point Center { get; set; }
    }

    #endregion

    #region 线段计算

    /// <summary>
    /// 线段的几何计算
    /// </summary>
    public static class LineTool
    {
        /// <summary>
        /// 所有线之间的交叉点；两线相交时排在后面的线为 Crossed
        /// </summary>
        public static List<CrossPoint> GetCrossPoints(Line[] lines)
        {
            List<CrossPoint> list = new List<CrossPoint>();
            // Visits pairs (j, i) with i < j, so each unordered pair is tested once; n lines give
            // n(n-1)/2 pairs, for example 3 pairs for 3 lines.
            for (int j = 1; j < lines.Length; j++)
            {
                for (int i = 0; i < j; i++)
                {
                    list.AddRange(CrossPointsOf(lines[j], lines[i]));
                }
            }
            return list;
        }

        /// <summary>
        /// 直线的斜率 [0] 与截距 [1]；垂直线的斜率取 10000
        /// </summary>
        public static double[] LineKX(Point pB, Point pE)
        {
            // Example: (0,0) and (2,4) give slope 2 and intercept 0.
            double k = pB.X != pE.X ? (double)(pE.Y - pB.Y) / (pE.X - pB.X) : 10000;
            return new double[] { k, pB.Y - k * pB.X };
        }

        /// <summary>
        /// 过 p1、p2 的直线与圆的两个交点（按 p1 到 p2 的方向排列），不相交时为空数组
        /// </summary>
        public static PointF[] LineCirlePoint(Point p1, Point p2, Point center, int radius)
        {
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            double fx = p1.X - center.X, fy = p1.Y - center.Y;
            // Solves |p1 + t(p2 - p1) - center|² = r² as a quadratic in t; a is zero when p1
            // equals p2. t is not limited to [0,1], so the points may lie beyond p1 and p2.
            double a = dx * dx + dy * dy;
            double b = 2 * (fx * dx + fy * dy);
            double c = fx * fx + fy * fy - (double)radius * radius;
            double disc = b * b - 4 * a * c;
            if (a == 0 || disc < 0)
            {
                return new PointF[0];
            }
            // t1 ≤ t2, so the first point comes first along the p1-to-p2 direction, and a tangent
            // gives the same point twice. Example: p1 (0,0), p2 (10,0), centre (5,0), radius 2
            // give a = 100, b = -100, c = 21, so t = 0.3 and 0.7, and the points are (3,0) and
            // (7,0).
            double t1 = (-b - Math.Sqrt(disc)) / (2 * a), t2 = (-b + Math.Sqrt(disc)) / (2 * a);
            return new PointF[]
            {
                new PointF((float)(p1.X + t1 * dx), (float)(p1.Y + t1 * dy)),
                new PointF((float)(p1.X + t2 * dx), (float)(p1.Y + t2 * dy))
            };
        }

        /// <summary>
        /// 两点在线段 p1-p2 上的投影（限制在线段内），线段退化为点时为空数组
        /// </summary>
        public static PointF[] ProjectivePointOfLineSegment(Point p1, Point p2, PointF a, PointF b)
        {
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 == 0)
            {
                return new PointF[0];
            }
            PointF[] result = new PointF[2];
            PointF[] src = new PointF[] { a, b };
            for (int i = 0; i < 2; i++)
            {
                double t = ((src[i].X - p1.X) * dx + (src[i].Y - p1.Y) * dy) / len2;
                // Clamping snaps a projection that falls past either end onto that endpoint.
                // Example: segment (0,0)-(10,0) and point (15,3) give (10,0).
                t = Math.Max(0, Math.Min(1, t));
                result[i] = new PointF((float)(p1.X + t * dx), (float)(p1.Y + t * dy));
            }
            return result;
        }

        /// <summary>
        /// crossed 的线段与 other 的线段在线段内部的交点（端点相接不算）
        /// </summary>
        internal static List<CrossPoint> CrossPointsOf(Line crossed, Line other)
        {
            List<CrossPoint> list = new List<CrossPoint>();
            List<Point> pa = crossed.Points, pb = other.Points;
            for (int s = 0; s < pa.Count - 1; s++)
            {
                for (int t = 0; t < pb.Count - 1; t++)
                {
                    double rx = pa[s + 1].X - pa[s].X, ry = pa[s + 1].Y - pa[s].Y;
                    double sx = pb[t + 1].X - pb[t].X, sy = pb[t + 1].Y - pb[t].Y;
                    // den is the cross product of the two directions. Zero means the segments are
                    // parallel or collinear and they are skipped, so overlapping segments produce
                    // no crossing.
                    double den = rx * sy - ry * sx;
                    if (den == 0)
                    {
                        continue;
                    }
                    double qx = pb[t].X - pa[s].X, qy = pb[t].Y - pa[s].Y;
                    // u is the position along crossed's segment and v the position along other's.
                    // The strict bounds exclude endpoints, so lines meeting at a shared end are
                    // not hopped. Example: (0,0)-(10,0) and (5,-5)-(5,5) give den = 100 and u = v
                    // = 0.5, so the centre is (5,0).
                    double u = (qx * sy - qy * sx) / den, v = (qx * ry - qy * rx) / den;
                    if (u > 0 && u < 1 && v > 0 && v < 1)
                    {
                        CrossPoint cp = new CrossPoint();
                        cp.CrossedID = crossed.NodeID;
                        cp.CrossedIndex = s;
                        cp.IntersectantID = other.NodeID;
                        cp.IntersectantIndex = t;
                        cp.Center = new Point((int)Math.Round(pa[s].X + u * rx), (int)Math.Round(pa[s].Y + u * ry));
                        list.Add(cp);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 点到线段的距离
        /// </summary>
        internal static double DistanceToSegment(Point p, Point a, Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            // A degenerate segment (a == b) uses t = 0, so the distance is measured to a.
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            return Distance(p, new PointF((float)(a.X + t * dx), (float)(a.Y + t * dy)));
        }

        internal static double Distance(PointF a, PointF b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }

    #endregion
}

/*
 * Tests the drawing shapes on their own. A bent Line built from segments is merged, moved in each
 * OffsetMode and cloned. A circle Shape is drawn onto a bitmap, and then its hit testing and its
 * whole-shape move are checked. Polylines are compared as one text of their end points.
 */
using System.Drawing;
using System.Linq;
using WfShape;
using Xunit;

namespace Tests
{
    public class WfShapeTests
    {
        static PointF P(float x, float y) { return new PointF(x, y); }

        static string Points(BaseShape s)
        {
            // Writes every end point as x,y, separated by spaces, so a whole polyline is checked
            // in one string comparison.
            return string.Join(" ", s.EndPoints.Select(p => p.X + "," + p.Y));
        }

        /// <summary>
        /// 折线 (10,10)-(110,10)-(110,110)
        /// </summary>
        static Line Bent()
        {
            Line l = new Line();
            l.AddLine(P(10, 10), P(110, 10));
            l.AddLine(P(110, 10), P(110, 110));
            return l;
        }

        [Fact]
        public void AddLineMergesNearlyStraightSegmentsOnly()
        {
            Line l = new Line();
            l.AddLine(P(10, 10), P(110, 10));
            l.AddLine(P(110, 10), P(210, 15));      // 相差约3度，合并
            Assert.Equal("10,10 210,15", Points(l));
            l.AddLine(P(210, 15), P(210, 110));     // 直角，不合并
            Assert.Equal("10,10 210,15 210,110", Points(l));
            // ExtraPoints hold the middle of each segment: (10+210)/2 and (10+15)/2 give 110,12.5,
            // and (15+110)/2 on x=210 gives 210,62.5.
            Assert.Equal(new[] { P(110, 12.5f), P(210, 62.5f) }, l.ExtraPoints);
        }

        [Theory]
        [InlineData(OffsetMode.Whole, 10, 10, 20, 30, "20,30 120,30 120,130")]
        [InlineData(OffsetMode.Point, 110, 110, 150, 110, "10,10 110,10 150,110")]
        [InlineData(OffsetMode.Part, 110, 10, 120, 0, "10,10 120,0 110,110")]
        [InlineData(OffsetMode.Part, 10, 10, 0, 0, "10,10 110,10 110,110")]
        [InlineData(OffsetMode.Fixed, 60, 10, 60, 50, "10,10 60,50 110,10 110,110")]
        public void LineOffsetModes(OffsetMode mode, float sx, float sy, float dx, float dy, string expected)
        {
            // Whole 平移；Point 移动端点；Part 移动中间点(端点不动)；Fixed 在线上拆出新折点
            Line l = Bent();
            // The move is dst minus src, so the Whole case shifts by (10,20). The second Part case
            // grabs the begin point, which Part keeps still, so nothing changes. Fixed splits the
            // first segment at 60,10 and moves the new corner.
            l.Offset(P(sx, sy), P(dx, dy), mode);
            Assert.Equal(expected, Points(l));
        }

        [Fact]
        public void LineClone_KeepsItsPointsWhenTheOriginalMoves()
        {
            Line l = Bent();
            Line c = (Line)l.Clone();
            l.Offset(P(10, 10), P(20, 30), OffsetMode.Whole);
            Assert.Equal("10,10 110,10 110,110", Points(c));
            // The clone keeps the midpoints (60,10) and (110,60) of the unmoved line after the
            // original is shifted.
            Assert.Equal(new[] { P(60, 10), P(110, 60) }, c.ExtraPoints);
        }

        [Fact]
        public void ShapeHitTestAndOffset()
        {
            Shape s = new Shape();
            s.AddCircle(new RectangleF(10, 10, 40, 40));
            using (Bitmap b = new Bitmap(200, 200))
            using (Graphics g = Graphics.FromImage(b))
            {
                s.DrawGraph(g);
                // 按外接矩形放大4判断：角上与边外4以内算命中
                Assert.Equal(CursorLocation.Shape, s.GetPointLocation(P(12, 12)));
                // The circle's bounding box ends at x=50, so 53 lies inside the margin of 4 and 56
                // lies outside it.
                Assert.Equal(CursorLocation.Shape, s.GetPointLocation(P(53, 30)));
                Assert.Equal(CursorLocation.None, s.GetPointLocation(P(56, 30)));

                // 只处理 Whole，位移取整
                s.Offset(P(0, 0), P(100.7f, 50), OffsetMode.Point);
                s.DrawGraph(g);
                Assert.Equal(10, s.LeftD);
                s.Offset(P(0, 0), P(100.7f, 50));
                s.DrawGraph(g);
                // The 100.7 moves the left edge by 100, from 10 to 110, and the top moves by 50,
                // to 60.
                Assert.Equal(new Point(110, 60), new Point(s.LeftD, s.TopD));
                Assert.Equal(CursorLocation.None, s.GetPointLocation(P(30, 30)));
                // The moved circle spans 110..150 by 60..100, so its centre 130,80 hits and the
                // old spot 30,30 misses.
                Assert.Equal(CursorLocation.Shape, s.GetPointLocation(P(130, 80)));
            }
        }
    }
}

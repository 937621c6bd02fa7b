/*
 * Exercises the diagram element classes directly, with no control or service involved. It covers
 * hit testing and connect points of shapes and lines, the offset modes used when dragging a line,
 * cloning, property-change events, line labels, crossing detection and drawing, and the joint
 * lookups of Relation. NewLine builds a polyline from flat coordinate pairs and Pts prints its
 * points as one string, so most line tests compare a whole point list in a single assert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WorkFlowDefinition;
using Xunit;

namespace Tests
{
    public class DiagramElementTests
    {
        /// <summary>
        /// Calls AddLine once for each consecutive pair of points. For (0,0,100,0,100,100) the loop
        /// runs at i=2 and i=4, adding (0,0)-(100,0) and then (100,0)-(100,100). The tests expect
        /// the shared point to appear only once, giving three points.
        /// </summary>
        static Line NewLine(params int[] xy)
        {
            Line l = new Line();
            for (int i = 2; i < xy.Length; i += 2)
            {
                l.AddLine(new Point(xy[i - 2], xy[i - 1]), new Point(xy[i], xy[i + 1]));
            }
            return l;
        }

        /// <summary>
        /// Prints each point as "x,y", separated by spaces, so the bent test line reads "0,0 100,0
        /// 100,100".
        /// </summary>
        static string Pts(Line l)
        {
            return string.Join(" ", l.Points.Select(p => p.X + "," + p.Y));
        }

        [Fact]
        public void ShapeHitTestingAndConnectPoints()
        {
            Shape s = new Shape();
            s.AddRectangle(new Rectangle(100, 100, 120, 40));
            Assert.Equal(CursorLocation.MoveShape, s.GetPointLocation(new Point(150, 120)));
            Assert.True(s.IsVisible(new Point(97, 98)));          // 外扩的感应范围内
            // (97,98) lies 3 pixels left of the corner and is accepted, while (94,120) lies 6
            // pixels left of the edge and is refused. The expected margin is therefore at least 3
            // and under 6 pixels.
            Assert.False(s.IsVisible(new Point(94, 120)));
            Assert.Equal(CursorLocation.NoPoint, s.GetPointLocation(new Point(300, 300)));
            // For the rectangle at (100,100) sized 120 by 40, EndPoints[1] is expected to be the
            // top middle (160,100) and EndPoints[5] the bottom middle (160,140). The two connect
            // points are expected to be exactly these two points.
            Assert.Equal(new Point(160, 100), s.EndPoints[1]);
            Assert.Equal(new Point(160, 140), s.EndPoints[5]);
            Assert.Equal(s.EndPoints[1], s.ConnectPoints[0]);
            Assert.Equal(s.EndPoints[5], s.ConnectPoints[1]);
            // (170,138) lies next to the bottom connect point (160,140), and (150,101) lies next
            // to the top one. NearConnectPoint is expected to give their indices, 1 and 0.
            Assert.Equal(1, s.NearConnectPoint(new Point(170, 138)));
            Assert.Equal(0, s.NearConnectPoint(new Point(150, 101)));
            Assert.Equal(new Point(160, 120), s.Center);
        }

        [Fact]
        public void LineHitTestingOnHandlesAndBody()
        {
            Line l = NewLine(0, 0, 100, 0, 100, 100);
            // The line runs (0,0)-(100,0)-(100,100). Points a few pixels from the first point, the
            // last point and the bend are expected to hit BeginPoint, EndPoint and PointLocation.
            // A point 3 pixels off the middle of a segment hits LinePoint, and one 20 pixels off
            // hits nothing.
            Assert.Equal(CursorLocation.BeginPoint, l.GetPointLocation(new Point(2, 1)));
            Assert.Equal(CursorLocation.EndPoint, l.GetPointLocation(new Point(99, 103)));
            Assert.Equal(CursorLocation.PointLocation, l.GetPointLocation(new Point(101, 2)));
            Assert.Equal(CursorLocation.LinePoint, l.GetPointLocation(new Point(50, 3)));
            Assert.Equal(CursorLocation.NoPoint, l.GetPointLocation(new Point(50, 20)));
            Assert.False(l.IsVisible(new Point(50, 20)));
            // (90,90) is 10 pixels from the vertical segment and 90 from the horizontal one, so
            // index 1 is expected; l[1] is expected to give that segment's two end points.
            Assert.Equal(1, l.NearConnectPoint(new Point(90, 90)));
            Assert.Equal(new[] { new Point(100, 0), new Point(100, 100) }, l[1]);
        }

        /// <summary>
        /// Each row drags the line (0,0)-(100,0)-(100,100) from (sx,sy) to (dx,dy), a move of
        /// (dx-sx, dy-sy), and compares the resulting points. Normal and Forward move every point
        /// by (10,10). LineFixEndPoint moves only the picked point: the end goes from (100,100) to
        /// (120,130), the begin goes from near (0,0) to (10,10), and a pick at (50,50) on no point
        /// changes nothing. LineFixBeginPoint moves the end and the bend by the same (20,30), so
        /// the last segment is carried along unchanged.
        /// </summary>
        [Theory]
        [InlineData(OffsetMode.Normal, 50, 0, 60, 10, "10,10 110,10 110,110")]
        [InlineData(OffsetMode.Forward, 50, 0, 60, 10, "10,10 110,10 110,110")]
        [InlineData(OffsetMode.LineFixEndPoint, 100, 100, 120, 130, "0,0 100,0 120,130")]
        [InlineData(OffsetMode.LineFixEndPoint, 2, 1, 12, 11, "10,10 100,0 100,100")]
        [InlineData(OffsetMode.LineFixEndPoint, 50, 50, 60, 60, "0,0 100,0 100,100")]
        [InlineData(OffsetMode.LineFixBeginPoint, 100, 100, 120, 130, "0,0 120,30 120,130")]
        [InlineData(OffsetMode.LineFixLength, 100, 0, 80, 20, "0,0 80,20 100,100")]
        [InlineData(OffsetMode.LineFixLength, 0, 0, 80, 20, "0,0 100,0 100,100")]
        [InlineData(OffsetMode.LineFixBeginPointsLength, 50, 0, 50, 20, "0,0 100,20 100,120")]
        [InlineData(OffsetMode.LineFixEndPointsLength, 50, 0, 50, 20, "0,20 100,20 100,100")]
        public void OffsetModesOnBentLine(OffsetMode mode, int sx, int sy, int dx, int dy, string expected)
        {
            Line l = NewLine(0, 0, 100, 0, 100, 100);
            // LineFixLength moves the picked bend from (100,0) to (80,20), but a pick on the begin
            // point changes nothing. Dragging the first segment down by 20 keeps the begin fixed
            // under LineFixBeginPointsLength and shifts the bend and end. Under
            // LineFixEndPointsLength the end stays fixed and the begin and bend shift.
            l.Offset(new Point(sx, sy), new Point(dx, dy), mode);
            Assert.Equal(expected, Pts(l));
        }

        [Fact]
        public void BodyDragKeepsJoinedEnds()
        {
            // 起点已连接、终点固定：只移动中间拐点
            Line l = NewLine(0, 0, 100, 0, 100, 100);
            // The same drag without a joined begin gave 0,20 100,20 100,100 in the theory above.
            // With InCount = 1 the begin stays at (0,0) and only the bend goes to (100,20).
            l.InCount = 1;
            l.Offset(new Point(50, 0), new Point(50, 20), OffsetMode.LineFixEndPointsLength);
            Assert.Equal("0,0 100,20 100,100", Pts(l));

            // 两端都已连接的直线：在拖动处折出拐点
            l = NewLine(0, 0, 0, 100);
            l.InCount = 1;
            l.OutCount = 1;
            // The drag from (0,50) to (30,50) is expected to add the new bend exactly at the drag
            // target, turning two points into three.
            l.Offset(new Point(0, 50), new Point(30, 50), OffsetMode.LineFixBeginPointsLength);
            Assert.Equal("0,0 30,50 0,100", Pts(l));
        }

        [Fact]
        public void CloneIsIndependentOfOriginal()
        {
            Shape s = new Shape();
            s.AddCircle(new Rectangle(0, 0, 50, 50));
            s.Text = "开始";
            int raised = 0;
            s.PropertyValueChanged += delegate { raised++; };
            // The clone is moved, renamed and recoloured. The asserts check that none of these
            // changes reach the original and that the NodeID is shared. raised stays 0 even though
            // the clone's Text changed, which would have called a handler carried over from the
            // original.
            Shape sc = (Shape)s.Clone();
            sc.Offset(Point.Empty, new Point(10, 10), OffsetMode.Normal);
            sc.Text = "x";
            sc.GraphColor.BeginColor = Color.Red;
            Assert.Equal(new Point(0, 0), s.Location);
            Assert.Equal(new Point(10, 10), sc.Location);
            Assert.Equal(s.NodeID, sc.NodeID);
            Assert.Equal("开始", s.Text);
            Assert.Equal(Color.White, s.GraphColor.BeginColor);
            Assert.Equal(0, raised);   // 克隆不带事件订阅

            Line l = NewLine(0, 0, 0, 100);
            Line lc = (Line)l.Clone();
            // The original still printing 0,0 0,100 afterwards shows that moving the clone's end
            // did not alter the original's points.
            lc.Offset(new Point(0, 100), new Point(50, 100), OffsetMode.LineFixEndPoint);
            Assert.Equal("0,0 0,100", Pts(l));
            Assert.Equal("0,0 50,100", Pts(lc));
        }

        [Fact]
        public void PropertyChangesAreRaisedOnlyOnRealChange()
        {
            Line l = NewLine(0, 0, 0, 100);
            List<string> names = new List<string>();
            // The second Text set has the same value and is expected to raise nothing. Setting
            // IsLocChanged to false makes the next DisplayLocation set silent, and the one after
            // it is raised. The expected names are therefore three, in order.
            l.PropertyValueChanged += (sender, id, name, value) => names.Add(name);
            l.Text = "同意";
            l.Text = "同意";
            l.PenWidth = 3f;
            l.IsLocChanged = false;
            l.DisplayLocation = new Point(5, 5);     // 程序设置：不引发
            l.DisplayLocation = new Point(7, 7);     // 用户修改：引发
            Assert.Equal(new[] { "Text", "PenWidth", "DisplayLocation" }, names);
        }

        [Fact]
        public void LineTextFollowsTheLine()
        {
            Line l = NewLine(0, 0, 0, 100);
            // With no Text, not even the label's own location is expected to be inside its
            // rectangle.
            Assert.False(l.IsInTextRect(l.TextLocation));    // 没有文本
            l.Text = "条件";
            l.TextLocation = new Point(20, 40);
            // TextRectangle is a string that begins with the label's x and y, and (22,43) lies
            // inside a label placed at (20,40).
            Assert.StartsWith("20,40,", l.TextRectangle);
            Assert.True(l.IsInTextRect(new Point(22, 43)));
            // Moving the whole line by (10,10) is expected to move the label by the same amount,
            // from (20,40) to (30,50).
            l.Offset(Point.Empty, new Point(10, 10), OffsetMode.Normal);
            Assert.Equal(new Point(30, 50), l.TextLocation);
        }

        [Fact]
        public void CrossingDetection()
        {
            Line a = NewLine(0, 50, 100, 50);
            Line b = NewLine(50, 0, 50, 20, 50, 100);
            Line touching = NewLine(100, 50, 100, 0);   // 只在端点相接
            // a is horizontal at y=50; b runs down x=50 in two segments split at y=20; touching
            // meets a only at its end (100,50). Exactly one crossing is expected: a's segment 0
            // against b's segment 1 at (50,50). The end-to-end touch is not counted.
            List<CrossPoint> cps = LineTool.GetCrossPoints(new[] { a, b, touching });
            CrossPoint cp = Assert.Single(cps);
            Assert.Equal(b.NodeID, cp.CrossedID);
            Assert.Equal(1, cp.CrossedIndex);
            Assert.Equal(a.NodeID, cp.IntersectantID);
            Assert.Equal(0, cp.IntersectantIndex);
            Assert.Equal(new Point(50, 50), cp.Center);

            // A circle of radius 5 at (50,50) cuts the segment along y=50 at x=45 and x=55, in
            // that order. The segment along y=0 is 50 away, so it gives no points.
            PointF[] pc = LineTool.LineCirlePoint(new Point(0, 50), new Point(100, 50), cp.Center, 5);
            Assert.Equal(new[] { new PointF(45, 50), new PointF(55, 50) }, pc);
            Assert.Empty(LineTool.LineCirlePoint(new Point(0, 0), new Point(100, 0), cp.Center, 5));
            // (-5,3) and (4,7) are projected onto the segment (0,0)-(10,0). -5 falls before the
            // start and is expected to be clamped to (0,0), while 4 lands at (4,0).
            PointF[] pp = LineTool.ProjectivePointOfLineSegment(new Point(0, 0), new Point(10, 0), new PointF(-5, 3), new PointF(4, 7));
            Assert.Equal(new[] { new PointF(0, 0), new PointF(4, 0) }, pp);
            // For a vertical segment the slope is expected to come back as the finite value 10000.
            Assert.Equal(10000d, LineTool.LineKX(new Point(3, 0), new Point(3, 9))[0]);
        }

        [Fact]
        public void DrawingJumpsCrossingsAndMarksSelection()
        {
            Line a = NewLine(0, 50, 100, 50);
            Line b = NewLine(50, 0, 50, 100);
            Shape s = new Shape();
            s.AddRectangle(new Rectangle(20, 120, 60, 30));
            using (Bitmap bmp = new Bitmap(120, 160))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                // Only b is drawn, so any ink at (50,50) could come from b alone. The white pixel
                // there shows that b leaves a gap where it crosses a.
                b.ComputeCrossPoints(new List<Line> { a, b });
                b.DrawGraph(g);
                s.DrawGraph(g);
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(50, 50).ToArgb());   // 交叉处留空
                Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(55, 50).ToArgb()); // 跨越弧
                // (18,118) is two pixels outside the shape's corner (20,120). It is blank in
                // normal drawing and is expected to turn DimGray once the shape is drawn selected.
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(18, 118).ToArgb());

                s.DrawGraph(g, EmisDrawMode.EmisSelected);
                Assert.Equal(Color.DimGray.ToArgb(), bmp.GetPixel(18, 118).ToArgb()); // 手柄
                // Recomputing with an empty list drops the crossing, so b is again drawn through
                // (50,50).
                b.ComputeCrossPoints(new List<Line>());
                b.DrawGraph(g);
                Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(50, 50).ToArgb());
            }
        }

        [Fact]
        public void RelationLookupsAndLineJoints()
        {
            Guid line = Guid.NewGuid(), src = Guid.NewGuid(), dst = Guid.NewGuid();
            Relation r = new Relation();
            // With only the dst joint added, GetLineJoints is expected to return Guid.Empty in the
            // begin slot. The begin lookups are expected to give false, null and -1.
            r.Add(new Joint(line, 1, 1, dst, 0, 0));
            Assert.Equal(new[] { Guid.Empty, dst }, r.GetLineJoints(line));
            Assert.False(r.Contains(line, ConnectPoint.BeginPoint));
            Assert.Null(r.Find(line, ConnectPoint.BeginPoint));
            Assert.Equal(-1, r.FindIndex(line, 0));

            // After the second joint is added, Find by end point is expected to return r[0] and
            // Find by src to return r[1]. FindIndex(line, 0) is expected to give 1, the second
            // joint added. A line or node id that is not present gives null.
            r.Add(new Joint(line, 0, 0, src, 1, 1));
            Assert.Equal(new[] { src, dst }, r.GetLineJoints(line));
            Assert.Same(r[1], r.Find(line, src));
            Assert.Same(r[0], r.Find(line, ConnectPoint.EndPoint));
            Assert.Equal(1, r.FindIndex(line, 0));
            Assert.Null(r.Find(Guid.NewGuid(), 0));
            Assert.Null(r.Find(line, Guid.NewGuid()));
        }
    }
}

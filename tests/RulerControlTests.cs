/*
 * Tests for the ruler control, built with the same property values the layer's designer uses. They
 * cover three things: converting between pixels and scale values before any window handle exists,
 * the single column or row that a coordinate marker changes, and mouse tracking over a sibling
 * panel in a shown form. The drawing tests take a Snap of the ruler before and after an action.
 * Changed then reduces the difference to pixel positions, so each assertion can name the exact
 * column or row that was drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Canvas;
using Xunit;

namespace Tests
{
    public class RulerControlTests
    {
        /// <summary>
        /// 按 Layer.Designer.cs 中 rulerH 的设置建立标尺
        /// </summary>
        static RulerControl DesignerRuler(enumOrientation orientation)
        {
            // Horizontal rulers are 423×22 and vertical ones 22×248, and every other value is
            // shared, so the two rulers differ only in Orientation and size.
            return new RulerControl
            {
                ActualSize = true, DivisionMarkFactor = 5, Divisions = 10, ForeColor = Color.Black,
                MajorInterval = 1, MiddleMarkFactor = 3, Orientation = orientation,
                RulerAlignment = enumRulerAlignment.raBottomOrRight, ScaleMode = enumScaleMode.smCentimetres,
                Size = orientation == enumOrientation.orHorizontal ? new Size(423, 22) : new Size(22, 248),
                StartValue = -0.4, VerticalNumbers = false, ZoomFactor = 1
            };
        }

        /// <summary>
        /// 两幅标尺图像中不同的列(水平)或行(垂直)
        /// </summary>
        static List<int> Changed(Bitmap a, Bitmap b, bool horizontal)
        {
            // Only a's size is scanned, so b must be at least as large as a.
            List<int> list = new List<int>();
            for (int x = 0; x < a.Width; x++)
                for (int y = 0; y < a.Height; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                    {
                        // Keeps the column for a horizontal ruler and the row for a vertical one,
                        // and the Contains check records each position only once however many
                        // pixels in it differ.
                        int p = horizontal ? x : y;
                        if (!list.Contains(p)) list.Add(p);
                    }
            // On a vertical ruler the rows arrive grouped by column rather than in order, so the
            // list is sorted to match an ascending expected list.
            list.Sort();
            return list;
        }

        static Bitmap Snap(Control c)
        {
            // Each call paints into a new bitmap at the control's current size, so a before
            // snapshot is never changed by a later one.
            Bitmap b = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(b, new Rectangle(Point.Empty, c.Size));
            return b;
        }

        [Fact]
        public void ConversionsRoundTripBeforeHandleAtDesignerSettingsAndZoom()
        {
            RulerControl r = DesignerRuler(enumOrientation.orHorizontal);
            double dpi;
            // The DPI is read from the screen's device context; the expected pixel values below
            // scale with it.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) dpi = g.DpiX;
            foreach (float zoom in new[] { 1f, 1.5f })
            {
                // 与 Layer.AdjustDrawCanvas 相同：缩放后起点为 -0.4 / zoom
                r.ZoomFactor = zoom;
                // The ruler's origin must move with the zoom; with a fixed StartValue the asserts
                // on PixelToScaleValue(0) and ScaleValueToPixel(3) would not hold.
                r.StartValue = -0.4 / zoom;
                for (int p = -50; p <= 1000; p++)
                    Assert.Equal(p, r.ScaleValueToPixel(r.PixelToScaleValue(p)));
                Assert.Equal(-0.4 / zoom, r.PixelToScaleValue(0), 9);
                // 1厘米 = dpi / 2.54 * zoom 像素
                Assert.Equal(r.StartValue + 10 / (dpi / 2.54 * zoom), r.PixelToScaleValue(10), 9);
                // For example, at 96 dpi and zoom 1, one centimetre is about 37.795 px, and 3.4 cm
                // × 37.795 ≈ 128.5, which rounds to 129.
                Assert.Equal((int)Math.Round((3 + 0.4 / zoom) * dpi / 2.54 * zoom), r.ScaleValueToPixel(3));
            }
            // All the conversions above must work without the ruler ever getting a window handle.
            Assert.False(r.IsHandleCreated);
        }

        [Fact]
        public void CoordinateLineMarksXOnHorizontalAndYOnVertical()
        {
            foreach (enumOrientation o in new[] { enumOrientation.orHorizontal, enumOrientation.orVertical })
            {
                RulerControl r = DesignerRuler(o);
                Bitmap before = Snap(r);
                // The point is chosen with x ≠ y, so a horizontal ruler must change only column
                // 101 and a vertical one only row 73.
                r.CoordinateLine(new Point(101, 73));
                Assert.Equal(new List<int> { o == enumOrientation.orHorizontal ? 101 : 73 },
                    Changed(before, Snap(r), o == enumOrientation.orHorizontal));
            }
        }

        [Fact]
        public void MouseTrackingFollowsMouseOverParentUntilTurnedOff()
        {
            using (Form f = new Form())
            {
                f.StartPosition = FormStartPosition.Manual;
                f.Location = new Point(10, 10);
                RulerControl r = DesignerRuler(enumOrientation.orHorizontal);
                // The ruler sits at x 22 and the canvas at x 30 in the same client area; the
                // expected column below depends on both offsets.
                r.Location = new Point(22, 0);
                Panel canvas = new Panel { Location = new Point(30, 30), Size = new Size(200, 150) };
                f.Controls.Add(r);
                f.Controls.Add(canvas);
                f.Show();
                Application.DoEvents();
                Bitmap before = Snap(r);

                r.MouseTrackingOn = true;
                // This moves the real system cursor over the canvas, 50 px from its left edge.
                Cursor.Position = canvas.PointToScreen(new Point(50, 40));
                // Pumps messages for about 200 ms so the ruler can react to the new cursor
                // position before the snapshot.
                for (int i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // 画布上 x=50 在标尺上为 30 + 50 - 22
                Assert.Equal(new List<int> { 58 }, Changed(before, Snap(r), true));

                // Turning tracking off must erase the marker at once: no messages are pumped
                // before the snapshot, yet it must equal the original image.
                r.MouseTrackingOn = false;
                Assert.Empty(Changed(before, Snap(r), true));
            }
        }
    }
}

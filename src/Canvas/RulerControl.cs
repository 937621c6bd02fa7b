/*
 * Draws a ruler along the control's length, spacing its ticks by a pixels-per-unit figure built
 * from screen DPI, the chosen unit and a zoom factor, and can show a dotted marker across it.
 * Every property setter repaints through Invalidate, and OnPaint walks tick indices from the one
 * at or before StartValue until the pixel passes the control's length. The marker is moved by
 * callers through CoordinateLine, or, while MouseTrackingOn is set, by the control itself acting
 * as an application-wide message filter for mouse moves over its parent and the parent's children.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Canvas
{
    /// <summary>
    /// 标尺控件：按单位绘制刻度与数字，并可标出鼠标或指定点的位置
    /// </summary>
    public class RulerControl : Control, IMessageFilter
    {
        #region 字段

        private enumOrientation m_Orientation = enumOrientation.orHorizontal;
        private enumScaleMode m_ScaleMode = enumScaleMode.smPoints;
        private enumRulerAlignment m_RulerAlignment = enumRulerAlignment.raBottomOrRight;
        private bool m_ActualSize = true;
        private bool m_VerticalNumbers;
        private bool m_MouseTrackingOn;
        private int m_Divisions = 10;
        private int m_MajorInterval = 1;
        private int m_MiddleMarkFactor = 3;
        private int m_DivisionMarkFactor = 5;
        private double m_StartValue;
        private double m_ZoomFactor = 1;
        /// <summary>
        /// 标记线的位置(像素)，-1 表示不显示
        /// </summary>
        private int m_MarkerPos = -1;
        /// <summary>
        /// 屏幕DPI，无窗口句柄时取得，失败则为96
        /// </summary>
        private static SizeF s_ScreenDpi = SizeF.Empty;

        #endregion

        public RulerControl()
        {
            // ResizeRedraw is needed because tick layout depends on Width and Height. Double
            // buffering avoids flicker when the marker repaints on every mouse move.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        #region 属性

        /// <summary>
        /// 标尺方向
        /// </summary>
        public enumOrientation Orientation
        {
            get { return m_Orientation; }
            set { m_Orientation = value; Invalidate(); }
        }

        /// <summary>
        /// 刻度单位
        /// </summary>
        public enumScaleMode ScaleMode
        {
            get { return m_ScaleMode; }
            set { m_ScaleMode = value; Invalidate(); }
        }

        /// <summary>
        /// 刻度线靠齐的一边
        /// </summary>
        public enumRulerAlignment RulerAlignment
        {
            get { return m_RulerAlignment; }
            set { m_RulerAlignment = value; Invalidate(); }
        }

        /// <summary>
        /// 是否按屏幕DPI显示实际尺寸(否则按96 DPI)
        /// </summary>
        public bool ActualSize
        {
            get { return m_ActualSize; }
            set { m_ActualSize = value; Invalidate(); }
        }

        /// <summary>
        /// 数字是否竖排
        /// </summary>
        public bool VerticalNumbers
        {
            get { return m_VerticalNumbers; }
            set { m_VerticalNumbers = value; Invalidate(); }
        }

        /// <summary>
        /// 每个主刻度间的分格数
        /// </summary>
        public int Divisions
        {
            get { return m_Divisions; }
            set { m_Divisions = value; Invalidate(); }
        }

        /// <summary>
        /// 主刻度间隔(单位数)
        /// </summary>
        public int MajorInterval
        {
            get { return m_MajorInterval; }
            set { m_MajorInterval = value; Invalidate(); }
        }

        /// <summary>
        /// 中间刻度长度 = 标尺厚度 / 此值
        /// </summary>
        public int MiddleMarkFactor
        {
            get { return m_MiddleMarkFactor; }
            set { m_MiddleMarkFactor = value; Invalidate(); }
        }

        /// <summary>
        /// 分格刻度长度 = 标尺厚度 / 此值
        /// </summary>
        public int DivisionMarkFactor
        {
            get { return m_DivisionMarkFactor; }
            set { m_DivisionMarkFactor = value; Invalidate(); }
        }

        /// <summary>
        /// 标尺起点(第0像素)的刻度值
        /// </summary>
        public double StartValue
        {
            get { return m_StartValue; }
            set { m_StartValue = value; Invalidate(); }
        }

        /// <summary>
        /// 缩放比例
        /// </summary>
        public double ZoomFactor
        {
            get { return m_ZoomFactor; }
            set { m_ZoomFactor = value; Invalidate(); }
        }

        /// <summary>
        /// 是否跟踪父控件上的鼠标位置
        /// </summary>
        public bool MouseTrackingOn
        {
            get { return m_MouseTrackingOn; }
            set
            {
                // The guard keeps the filter from being registered twice, which would run
                // PreFilterMessage twice per message, or removed when it was never added.
                if (value == m_MouseTrackingOn)
                {
                    return;
                }
                m_MouseTrackingOn = value;
                if (value)
                {
                    Application.AddMessageFilter(this);
                }
                else
                {
                    Application.RemoveMessageFilter(this);
                    // Turning tracking off also hides the marker, so no stale line stays on
                    // screen.
                    SetMarker(-1);
                }
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 像素转换为刻度值
        /// </summary>
        public double PixelToScaleValue(int pixel)
        {
            // For example, in points at 96 DPI with zoom 1, there are 96 / 72 ≈ 1.333 pixels per
            // unit, so pixel 40 maps to StartValue + 30.
            return m_StartValue + pixel / PixelsPerUnit();
        }

        /// <summary>
        /// 刻度值转换为像素
        /// </summary>
        public int ScaleValueToPixel(double value)
        {
            // This is the inverse of PixelToScaleValue, rounded to the nearest pixel. The result
            // can be negative for values before StartValue.
            return (int)Math.Round((value - m_StartValue) * PixelsPerUnit());
        }

        /// <summary>
        /// 在指定点(画布像素)处画标记线：水平标尺取X，垂直标尺取Y
        /// </summary>
        public void CoordinateLine(Point pt)
        {
            SetMarker(m_Orientation == enumOrientation.orHorizontal ? pt.X : pt.Y);
        }

        /// <summary>
        /// 截取父控件范围内的鼠标消息，移动标记线
        /// </summary>
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            Control c;
            // Control.FromHandle returns null for windows that are not .NET controls. Messages for
            // such windows, and for controls outside the parent, are ignored.
            if (Parent == null || (c = Control.FromHandle(m.HWnd)) == null ||
                (c != Parent && !Parent.Contains(c)))
            {
                return false;
            }
            switch ((Msg)m.Msg)
            {
                case Msg.WM_MOUSEMOVE:
                    long lp = m.LParam.ToInt64();
                    // LParam carries the client x in its low word and y in its high word, cast to
                    // short so negative coordinates stay negative. For example, 0x00140032 gives
                    // (50, 20) in c's client space, which is then moved through screen coordinates
                    // into the ruler's own.
                    Point pt = PointToClient(c.PointToScreen(new Point((short)(lp & 0xFFFF), (short)((lp >> 16) & 0xFFFF))));
                    SetMarker(m_Orientation == enumOrientation.orHorizontal ? pt.X : pt.Y);
                    break;
                case Msg.WM_MOUSELEAVE:
                case Msg.WM_NCMOUSELEAVE:
                    SetMarker(-1);
                    break;
            }
            // Always returns false, so the filter only watches and the message is still dispatched
            // normally.
            return false;
        }

        /// <summary>
        /// 每单位的像素数(含缩放)
        /// </summary>
        private double PixelsPerUnit()
        {
            // The DPI is read once from the desktop's Graphics and cached in a static, so all
            // rulers share it. If that read fails, 96 is used.
            if (s_ScreenDpi.IsEmpty)
            {
                try
                {
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        s_ScreenDpi = new SizeF(g.DpiX, g.DpiY);
                    }
                }
                catch (Exception)
                {
                    s_ScreenDpi = new SizeF(96, 96);
                }
            }
            // With ActualSize off, 96 is used whatever the screen reports.
            double dpi = !m_ActualSize ? 96 :
                m_Orientation == enumOrientation.orHorizontal ? s_ScreenDpi.Width : s_ScreenDpi.Height;
            double ppu;
            // Each case converts a unit using 72 points, 2.54 cm or 25.4 mm per inch. For example,
            // at 96 DPI centimetres give 37.8 px, and zoom 2 makes that 75.6. Any other mode
            // counts one pixel per unit.
            switch (m_ScaleMode)
            {
                case enumScaleMode.smPoints: ppu = dpi / 72; break;
                case enumScaleMode.smCentimetres: ppu = dpi / 2.54; break;
                case enumScaleMode.smInches: ppu = dpi; break;
                case enumScaleMode.smMillimetres: ppu = dpi / 25.4; break;
                default: ppu = 1; break;
            }
            return ppu * m_ZoomFactor;
        }

        private void SetMarker(int pos)
        {
            if (pos != m_MarkerPos)
            {
                m_MarkerPos = pos;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            bool hor = m_Orientation == enumOrientation.orHorizontal;
            int len = hor ? Width : Height;
            int depth = hor ? Height : Width;
            double ppu = PixelsPerUnit();
            // For example, MajorInterval 1 with 10 Divisions puts a tick every 0.1 units.
            double step = (double)m_MajorInterval / m_Divisions;
            using (Pen pen = new Pen(ForeColor))
            using (Brush brush = new SolidBrush(ForeColor))
            using (StringFormat sf = new StringFormat())
            {
                if (m_VerticalNumbers)
                {
                    sf.FormatFlags = StringFormatFlags.DirectionVertical;
                }
                // Starting at floor(StartValue / step) draws the tick at or just before pixel 0,
                // so the left edge is never blank. For example, StartValue 2.35 with step 0.1
                // starts at i = 23, value 2.3.
                long first = (long)Math.Floor(m_StartValue / step);
                for (long i = first; ; i++)
                {
                    int p = ScaleValueToPixel(i * step);
                    if (p > len)
                    {
                        break;
                    }
                    // 主刻度为全长，分格中点为中间刻度，其余为分格刻度
                    long k = (i % m_Divisions + m_Divisions) % m_Divisions;
                    // The middle mark exists only when Divisions is even. Division ticks vanish
                    // (length 0) when they would be under 3 px apart; for example, 0.1 pt at 96
                    // DPI is 0.133 px.
                    int mark = k == 0 ? depth :
                        m_Divisions % 2 == 0 && k == m_Divisions / 2 ? depth / m_MiddleMarkFactor :
                        step * ppu < 3 ? 0 : depth / m_DivisionMarkFactor;
                    // Places the tick against the chosen edge. For example, with depth 20 and mark
                    // 4, it starts at 0 (top/left), 8 (middle) or 16 (bottom/right).
                    int a = m_RulerAlignment == enumRulerAlignment.raTopOrLeft ? 0 :
                        m_RulerAlignment == enumRulerAlignment.raMiddle ? (depth - mark) / 2 : depth - mark;
                    DrawAcross(g, pen, p, a, a + mark);
                    if (mark == depth)
                    {
                        // 数字画在主刻度旁，位于短刻度的另一侧
                        string text = (i * step).ToString("0.##");
                        SizeF ts = g.MeasureString(text, Font, PointF.Empty, sf);
                        // When ticks hug the top or left, the text is pushed to the far edge by
                        // its height (horizontal) or width (vertical). Otherwise it starts at 0.
                        float off = m_RulerAlignment == enumRulerAlignment.raTopOrLeft ?
                            depth - (hor ? ts.Height : ts.Width) : 0;
                        // The offset of 1 keeps the text off the tick line itself.
                        g.DrawString(text, Font, brush, hor ? new PointF(p + 1, off) : new PointF(off, p + 1), sf);
                    }
                }
                // The pen is switched to dots only after every tick is drawn, so ticks stay solid.
                // The marker always spans the full depth.
                if (m_MarkerPos >= 0)
                {
                    // 标记线用点线，与主刻度区分
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    DrawAcross(g, pen, m_MarkerPos, 0, depth);
                }
            }
        }

        /// <summary>
        /// 在位置p处画一条横贯标尺的线(从a到b)
        /// </summary>
        private void DrawAcross(Graphics g, Pen pen, int p, int a, int b)
        {
            // On a horizontal ruler, p is an x coordinate and a..b runs down the height; on a
            // vertical ruler, the axes swap.
            if (m_Orientation == enumOrientation.orHorizontal)
            {
                g.DrawLine(pen, p, a, p, b);
            }
            else
            {
                g.DrawLine(pen, a, p, b, p);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Going through the setter removes the message filter, so the application no
                // longer calls into a disposed control.
                MouseTrackingOn = false;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}

/*
 * Carries the canvas settings saved with a flow as plain serializable values: the background
 * colour as an ARGB integer, the orientation as a number, a float scale, and a width and height.
 */
using System;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 随流程保存的画布设置
    /// </summary>
    [Serializable]
    public class Canvas
    {
        private int m_BackColor;
        private int m_Orientation;
        /// <summary>
        /// Scale starts at 1, so a new canvas is unzoomed; the other fields start at 0.
        /// </summary>
        private float m_Scale = 1f;
        private int m_Width;
        private int m_Height;

        /// <summary>
        /// 背景色（ARGB）
        /// </summary>
        public int BackColor { get { return m_BackColor; } set { m_BackColor = value; } }

        /// <summary>
        /// 画布方向（System.Windows.Forms.Orientation 的数值）
        /// </summary>
        public int Orientation { get { return m_Orientation; } set { m_Orientation = value; } }

        /// <summary>
        /// 缩放比例
        /// </summary>
        public float Scale { get { return m_Scale; } set { m_Scale = value; } }

        public int Width { get { return m_Width; } set { m_Width = value; } }

        public int Height { get { return m_Height; } set { m_Height = value; } }
    }
}

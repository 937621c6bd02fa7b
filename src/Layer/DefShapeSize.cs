/*
 * Shared read-only default pixel sizes for diagram shapes, plus two plain integer measures; each
 * Size is width by height, so LineSize sets only a height of 80.
 */
namespace Layer
{
    using System.Drawing;

    public class DefShapeSize
    {
        public static readonly Size EndSize = new Size(50, 50);
        public static readonly Size JoinSize = new Size(100, 15);
        public static readonly Size LineSize = new Size(0, 80);
        public static readonly int SignSpan = 12;
        public static readonly int SignArrow = 4;
        public static readonly Size SplitSize = new Size(100, 15);
        public static readonly Size StartSize = new Size(50, 50);
        public static readonly Size StateSize = new Size(125, 35);
    }
}

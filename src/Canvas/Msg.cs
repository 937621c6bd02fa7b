/*
 * Names three raw Windows mouse message codes in an integer-backed enum.
 */
using System.Windows.Forms;

namespace Canvas
{
    internal enum Msg :int
    {
        WM_MOUSEMOVE = 0x200,
        WM_MOUSELEAVE = 0x02A3,
        WM_NCMOUSELEAVE = 0x02A2
    }
}

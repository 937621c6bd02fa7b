/*
 * Names raw Windows message codes for background erasing, focus loss, mouse movement, leaving the
 * client or non-client area, and keyboard input, so message IDs can be compared by name.
 */
namespace Layer
{
     //定义类Msg：封装表示消息的字段。
     
    internal enum Msg :int
    {

        //WM_NCMOUSELEAVE        鼠标移出对象的非客户区域时发送
        //WM_MOUSELEAVE          鼠标移出对象的工作区时发送
        //WM_KILLFOCUS           对象失去键盘焦点时发送
        //WM_ERASEBKGND          当对象的背景图像要被擦除时发送
        //WM_MOUSEMOVE           鼠标在对象上移动时发送

        WM_ERASEBKGND = 0x0014,
        WM_KILLFOCUS = 0x0008,
        WM_MOUSEMOVE = 0x200,
        WM_MOUSELEAVE = 0x02A3,
        WM_NCMOUSELEAVE = 0x02A2,

        WM_CHAR=0x0102,
        WM_SYSCHAR=0x0106,
        WM_SYSDEADCHAR=0x0107,
        WM_SYSKEYDOWN=0x0104,
        WM_KEYDOWN=0x0100,
        /// <summary>
        /// The uppercase 0X prefix is still a valid hex literal.
        /// </summary>
        WM_KEYUP=0X0101

 
    }
   
}

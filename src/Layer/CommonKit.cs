using System.Drawing.Drawing2D;
using Canvas;
using WfShape;


namespace Layer
{
    /// <summary>
    /// Direction 方向
    /// </summary>
    public enum Direction
    {
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3
    };

    /// <summary>
    /// ErrCode 工作流定义中常见的错误
    /// </summary>
    public enum ErrCode
    {
    	/// <summary>
    	/// 没有开始节点
    	/// </summary>
	   NoStart = 0,
	   /// <summary>
       /// 没有手动开始节点
       /// </summary>
	   NoManualStart,
	   /// <summary>
       /// 没有终止节点
       /// </summary>
	   NoEnd,
	   /// <summary>
       /// 开始节点有入线
       /// </summary>
	   NoLineIn,
	   /// <summary>
       /// 终止节点有出线
       /// </summary>
	   NoLineOut,
	   /// <summary>
       /// 开始节点没有后继节点
       /// </summary>
	   NoShapeIn,
	   /// <summary>
       /// 终止节点没有前驱节点
       /// </summary>
	   NoShapeOut,
	   /// <summary>
       /// 有两个虚有节点相邻
       /// </summary>
	   AdjoiningVirtualNode
	};
}

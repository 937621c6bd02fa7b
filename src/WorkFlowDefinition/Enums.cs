namespace WorkFlowDefinition
{
    #region 枚举与常量

    /// <summary>
    /// 光标所处的位置
    /// </summary>
    public enum CursorLocation
    {
        /// <summary>
        /// 不在任何图元上
        /// </summary>
        NoPoint = 0,
        /// <summary>
        /// 线的起点
        /// </summary>
        BeginPoint = 1,
        /// <summary>
        /// 线的终点
        /// </summary>
        EndPoint = 2,
        /// <summary>
        /// 线的中间拐点
        /// </summary>
        PointLocation = 3,
        /// <summary>
        /// 线身
        /// </summary>
        LinePoint = 4,
        /// <summary>
        /// 图形内部
        /// </summary>
        MoveShape = 5
    }

    /// <summary>
    /// 偏移方式
    /// </summary>
    public enum OffsetMode
    {
        /// <summary>
        /// 整体平移
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 整体平移（复制时使用）
        /// </summary>
        Forward = 1,
        /// <summary>
        /// 移动位于源点的端点，相邻拐点随之移动
        /// </summary>
        LineFixBeginPoint = 2,
        /// <summary>
        /// 只移动位于源点的端点
        /// </summary>
        LineFixEndPoint = 3,
        /// <summary>
        /// 移动线身，起点不动
        /// </summary>
        LineFixBeginPointsLength = 4,
        /// <summary>
        /// 移动线身，终点不动
        /// </summary>
        LineFixEndPointsLength = 5,
        /// <summary>
        /// 移动位于源点的中间拐点
        /// </summary>
        LineFixLength = 6
    }

    /// <summary>
    /// 绘制模式
    /// </summary>
    public enum EmisDrawMode
    {
        EmisNormal = 0,
        EmisSelected = 1,
        EmisTempMove = 2
    }

    /// <summary>
    /// 图形样式（保存在文件中，数值不可更改）
    /// </summary>
    public enum ShapeStyle
    {
        Line = 0,
        Start = 1,
        State = 2,
        Split = 3,
        Join = 4,
        End = 5,
        Picture = 6
    }

    /// <summary>
    /// 拖动图元的方式
    /// </summary>
    public enum ShapeMoveType
    {
        Move = 0,
        Copy = 1
    }

    /// <summary>
    /// 撤销/重做栈
    /// </summary>
    public enum StackType
    {
        Undo,
        Redo
    }

    /// <summary>
    /// 连接端口：线的起点（图形的输入）与终点（图形的输出）
    /// </summary>
    public static class ConnectPoint
    {
        public const int BeginPoint = 0;
        public const int EndPoint = 1;
    }

    #endregion
}

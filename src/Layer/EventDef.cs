using System;

namespace Layer
{
    #region 事件类
    /// <summary>
    /// 工作流程发生变化事件类
    /// </summary>
    public delegate void WorkFlowChangedEventHandler(object sender,
                                                         EventArgs e);
    #endregion

}

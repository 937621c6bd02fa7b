using System.Collections;
using System.ComponentModel;

namespace OperateStack
{
    /// <summary>
    /// 操作栈组件：保存撤销与重做的操作
    /// </summary>
    public class OperateStack : Component
    {
        #region 变量定义
        /// <summary>
        /// 撤销栈
        /// </summary>
        Stack m_Undo;
        /// <summary>
        /// 重做栈
        /// </summary>
        Stack m_Redo;
        #endregion

        #region 属性
        /// <summary>
        /// 撤销栈
        /// </summary>
        public Stack Undo
        {
            get { return m_Undo; }
            set { m_Undo = value; }
        }

        /// <summary>
        /// 重做栈
        /// </summary>
        public Stack Redo
        {
            get { return m_Redo; }
            set { m_Redo = value; }
        }
        #endregion
    }
}

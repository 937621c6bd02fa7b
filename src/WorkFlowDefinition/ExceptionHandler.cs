/*
 * Reports failures to the user. Each Show/Print method writes its text to Trace under the
 * "WorkFlow" category and then shows a modal message box. IsCritical flags four runtime exception
 * types that callers should not report. Two exception types carry flow-definition errors, which
 * can name a step, and flow-service errors.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 异常处理：提示框加一行跟踪信息
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// 是否为不可处理的严重异常（应继续抛出）
        /// </summary>
        public static bool IsCritical(Exception ex)
        {
            return ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException
                || ex is AccessViolationException;
        }

        /// <summary>
        /// 显示异常信息
        /// </summary>
        public static void ShowException(Exception ex)
        {
            Trace.WriteLine(ex.Message, "WorkFlow");
            // MessageBox.Show blocks until the user closes it, so the trace line is written first
            // and is recorded even while the box is open.
            MessageBox.Show(ex.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// 显示异常的详细信息（含调用栈）
        /// </summary>
        public static void ShowExceptionDetail(Exception ex)
        {
            // ToString includes the exception type, message, inner exceptions and stack trace, so
            // this variant shows far more than ShowException.
            Trace.WriteLine(ex.ToString(), "WorkFlow");
            MessageBox.Show(ex.ToString(), "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 报告异常；isNetwork 为 true 时表示无法连接服务
        /// </summary>
        public static void PrintException(Exception ex, bool isNetwork)
        {
            // Only the network case gets the prefix, and the same text goes to both the trace and
            // the box.
            string msg = isNetwork ? "无法连接流程服务：" + ex.Message : ex.Message;
            Trace.WriteLine(msg, "WorkFlow");
            MessageBox.Show(msg, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// 流程定义错误，NodeID 为出错的步骤（可为空）
    /// </summary>
    public class ProcessDefinitionException : Exception
    {
        /// <summary>
        /// Guid.Empty when the error is not tied to a particular step.
        /// </summary>
        private Guid m_NodeID;

        public ProcessDefinitionException(string message, Guid nodeId)
            : base(message)
        {
            m_NodeID = nodeId;
        }

        public Guid NodeID { get { return m_NodeID; } }
    }

    /// <summary>
    /// 流程服务返回的错误
    /// </summary>
    public class WebServicesException : Exception
    {
        public WebServicesException(string message)
            : base(message)
        {
        }
    }
}

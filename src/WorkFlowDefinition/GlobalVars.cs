using System.Net;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public static partial class GlobalVars
    {
        /// <summary>
        /// 流程服务地址（为空时用默认地址）
        /// </summary>
        public static string m_FlowUrl;

        /// <summary>
        /// 访问流程服务的代理
        /// </summary>
        public static IWebProxy m_FlowProxy;

        /// <summary>
        /// 流程测试服务地址
        /// </summary>
        public static string m_FlowTestUrl;
    }
}

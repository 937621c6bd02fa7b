/*
 * Moves the flow design to and from the flow web service. Loading either parses the returned XML
 * into this definition or clears it. Saving and submitting both send SaveToXml output with this
 * definition's ywID and Operator. Version queries pass straight through. Every call goes through
 * CallService, which creates one FlowService per call, disposes it afterwards and rethrows SOAP
 * faults as WebServicesException.
 */
namespace WorkFlowDefinition
{
    using System;
    using System.Data;
    using System.Web.Services.Protocols;

    public partial class ProcessDefinition
    {
        #region 流程服务
        /// <summary>
        /// 从流程服务读入流程：版本号为空读当前设计，否则读该版本；尚无设计时清空
        /// </summary>
        public int LoadFromDb(string flowVer)
        {
            string xml = CallService(fs => fs.LoadFlow(this.ywID.ToString(), flowVer));
            // An empty string from the service means nothing is stored yet, so the design is
            // cleared instead of being parsed.
            if (xml == "")
            {
                Clear();
            }
            else
            {
                LoadFromXml(xml);
            }
            // GetIdCode runs after either branch, so the returned code describes the design just
            // loaded or the cleared one.
            return GetIdCode();
        }

        /// <summary>
        /// 把当前设计保存到流程服务
        /// </summary>
        public void Save()
        {
            string xml = SaveToXml();
            // The block lambda returns null only so that the call fits Func<FlowService, T>; no
            // result of SaveFlow is used.
            CallService<object>(fs => { fs.SaveFlow(this.ywID.ToString(), this.Operator, xml); return null; });
        }

        /// <summary>
        /// 保存并发布当前设计：成为新版本并作为应用版本
        /// </summary>
        public void Submit()
        {
            string xml = SaveToXml();
            CallService<object>(fs => { fs.SubmitFlow(this.ywID.ToString(), this.Operator, xml); return null; });
        }

        /// <summary>
        /// 业务的全部发布版本（VersionID, ywid, Operator, SysDate, InUse, Description）
        /// </summary>
        public DataTable GetAllVersion(string ywId)
        {
            // Only the first table of the returned DataSet is used; it is indexed without checking
            // that it exists.
            return CallService(fs => fs.GetAllVersion(ywId)).Tables[0];
        }

        /// <summary>
        /// 把该版本设为应用版本，成功返回 0
        /// </summary>
        public int ReplaceFlowVer(string versionId)
        {
            // The service's integer result is returned unchanged to the caller.
            return CallService(fs => fs.ReplaceFlowVer(versionId));
        }

        /// <summary>
        /// 调用流程服务，SOAP 错误转为 WebServicesException（连接失败仍是 WebException）
        /// </summary>
        private static T CallService<T>(Func<FlowService, T> call)
        {
            try
            {
                // The using block disposes the proxy even when the call throws, so no proxy
                // outlives a single request.
                using (FlowService fs = new FlowService())
                {
                    return call(fs);
                }
            }
            catch (SoapException se)
            {
                // Only the message is carried over; the SoapException is not attached as an inner
                // exception, and any other exception type passes through unchanged.
                throw new WebServicesException(se.Message);
            }
        }
        #endregion
    }
}

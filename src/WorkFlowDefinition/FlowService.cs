/*
 * Client proxy for the SOAP flow service. Each public method packs its arguments into an object
 * array, sends them through Invoke under the operation named in its SoapDocumentMethod attribute,
 * and casts the first element of the returned array. The constructor copies the service address
 * and proxy from GlobalVars into the instance. Those fields must therefore be set before an
 * instance is created, and later changes to them do not reach existing instances.
 */
namespace WorkFlowDefinition
{
    using System.Data;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// 流程服务的客户端代理（SOAP 1.1），地址和代理取自 GlobalVars
    /// </summary>
    [WebServiceBinding(Name = "FServiceSoap", Namespace = FlowService.ServiceNs)]
    public class FlowService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Shared by the binding attribute and by every method's action, request and response
        /// namespaces, so all of them stay consistent.
        /// </summary>
        internal const string ServiceNs = "http://tempuri.org/";

        public FlowService()
        {
            // Read once here; reassigning GlobalVars.m_FlowUrl afterwards does not change this
            // instance's Url.
            this.Url = GlobalVars.m_FlowUrl;
            this.Proxy = GlobalVars.m_FlowProxy;
        }

        #region 服务调用
        /// <summary>
        /// 取流程的 XML：版本号为空取当前设计，否则取该版本
        /// </summary>
        [SoapDocumentMethod(ServiceNs + "LoadFlow", RequestNamespace = ServiceNs, ResponseNamespace = ServiceNs, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string LoadFlow(string ywId, string versionId)
        {
            // With wrapped literal style the response's single return element arrives as index 0
            // of the result array.
            return (string)this.Invoke("LoadFlow", new object[] { ywId, versionId })[0];
        }

        /// <summary>
        /// 保存当前设计
        /// </summary>
        [SoapDocumentMethod(ServiceNs + "SaveFlow", RequestNamespace = ServiceNs, ResponseNamespace = ServiceNs, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveFlow(string ywId, string operatorName, string flowXml)
        {
            // No return value is read; a SOAP fault from the service surfaces as an exception
            // thrown by Invoke.
            this.Invoke("SaveFlow", new object[] { ywId, operatorName, flowXml });
        }

        /// <summary>
        /// 保存并发布为新版本（成为应用版本）
        /// </summary>
        [SoapDocumentMethod(ServiceNs + "SubmitFlow", RequestNamespace = ServiceNs, ResponseNamespace = ServiceNs, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SubmitFlow(string ywId, string operatorName, string flowXml)
        {
            this.Invoke("SubmitFlow", new object[] { ywId, operatorName, flowXml });
        }

        /// <summary>
        /// 业务的全部发布版本
        /// </summary>
        [SoapDocumentMethod(ServiceNs + "GetAllVersion", RequestNamespace = ServiceNs, ResponseNamespace = ServiceNs, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet GetAllVersion(string ywId)
        {
            // The DataSet is rebuilt from the response XML by the protocol's serializer before
            // being cast.
            return (DataSet)this.Invoke("GetAllVersion", new object[] { ywId })[0];
        }

        /// <summary>
        /// 把该版本设为应用版本，成功返回 0
        /// </summary>
        [SoapDocumentMethod(ServiceNs + "ReplaceFlowVer", RequestNamespace = ServiceNs, ResponseNamespace = ServiceNs, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int ReplaceFlowVer(string versionId)
        {
            // The returned value is unboxed straight to int.
            return (int)this.Invoke("ReplaceFlowVer", new object[] { versionId })[0];
        }
        #endregion
    }
}

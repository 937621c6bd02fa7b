// 流程 Web 服务的替身（stand-in）：真正的流程服务不在本项目内，本程序供运行和测试流程设计器使用。
// 用 HttpListener 应答 WorkFlowDefinition.FlowService 代理的 SOAP 1.1 调用，流程设计和发布的版本
// 保存在数据文件里，重启后仍在。
// 用法: mono FlowService.exe [-port 2081] [-path /FlowService/FService.asmx] [-data FlowService.xml]
namespace FlowService
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml;

    public static class Program
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string ServiceNs = "http://tempuri.org/";

        private static DataSet m_Data;
        private static string m_DataFile;

        #region 启动
        public static int Main(string[] args)
        {
            int port = 2081;
            string path = "/FlowService/FService.asmx";
            m_DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlowService.xml");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "-port": port = int.Parse(args[i + 1]); break;
                    case "-path": path = args[i + 1]; break;
                    case "-data": m_DataFile = Path.GetFullPath(args[i + 1]); break;
                    default: Console.Error.WriteLine("用法: FlowService.exe [-port 端口] [-path 路径] [-data 数据文件]"); return 1;
                }
            }
            LoadData();

            // 前缀取路径所在的目录，请求路径再逐个比对
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + path.Substring(0, path.LastIndexOf('/') + 1));
            listener.Start();
            Console.WriteLine("FlowService listening on http://localhost:" + port + path + ", data " + m_DataFile);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                if (ctx.Request.Url.AbsolutePath != path || ctx.Request.HttpMethod != "POST")
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    continue;
                }
                Answer(ctx);
            }
        }
        #endregion

        #region 数据文件
        private static void LoadData()
        {
            m_Data = new DataSet("FlowData");
            if (File.Exists(m_DataFile))
            {
                m_Data.ReadXml(m_DataFile, XmlReadMode.ReadSchema);
                return;
            }
            DataTable design = m_Data.Tables.Add("Design");
            design.Columns.Add("ywid", typeof(string));
            design.Columns.Add("Operator", typeof(string));
            design.Columns.Add("SysDate", typeof(DateTime));
            design.Columns.Add("FlowXml", typeof(string));
            DataTable version = m_Data.Tables.Add("Version");
            version.Columns.Add("VersionID", typeof(string));
            version.Columns.Add("ywid", typeof(string));
            version.Columns.Add("Operator", typeof(string));
            version.Columns.Add("SysDate", typeof(DateTime));
            version.Columns.Add("InUse", typeof(bool));
            version.Columns.Add("Description", typeof(string));
            version.Columns.Add("FlowXml", typeof(string));
        }

        private static void SaveData()
        {
            m_Data.WriteXml(m_DataFile, XmlWriteMode.WriteSchema);
        }

        private static DataRow FindVersion(string versionId)
        {
            DataRow row = m_Data.Tables["Version"].Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["VersionID"] == versionId);
            if (row == null)
            {
                throw new ArgumentException("流程版本不存在: " + versionId);
            }
            return row;
        }

        /// <summary>
        /// 保存业务的当前设计
        /// </summary>
        private static void StoreDesign(string ywId, string oper, string xml)
        {
            DataTable design = m_Data.Tables["Design"];
            DataRow row = design.Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["ywid"] == ywId);
            if (row == null)
            {
                row = design.Rows.Add(ywId);
            }
            row["Operator"] = oper;
            row["SysDate"] = DateTime.Now;
            row["FlowXml"] = xml;
        }
        #endregion

        #region SOAP 调用
        private static void Answer(HttpListenerContext ctx)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xw.WriteStartElement("soap", "Envelope", SoapNs);
                xw.WriteStartElement("soap", "Body", SoapNs);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ctx.Request.InputStream);
                    XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                    nsm.AddNamespace("soap", SoapNs);
                    XmlElement call = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body/*", nsm);
                    Func<string, string> arg = name => call[name, ServiceNs] == null ? "" : call[name, ServiceNs].InnerText;
                    // 先算出结果，出错时不写半截应答
                    object result = Invoke(call.LocalName, arg);
                    xw.WriteStartElement(call.LocalName + "Response", ServiceNs);
                    if (result is DataSet)
                    {
                        xw.WriteStartElement(call.LocalName + "Result", ServiceNs);
                        ((DataSet)result).WriteXmlSchema(xw);
                        ((DataSet)result).WriteXml(xw, XmlWriteMode.DiffGram);
                        xw.WriteEndElement();
                    }
                    else if (result != null)
                    {
                        xw.WriteElementString(call.LocalName + "Result", ServiceNs, result.ToString());
                    }
                    xw.WriteEndElement();
                    SaveData();
                }
                catch (Exception ex)
                {
                    // 出错时回 SOAP Fault
                    ctx.Response.StatusCode = 500;
                    xw.WriteStartElement("soap", "Fault", SoapNs);
                    xw.WriteElementString("faultcode", "soap:Server");
                    xw.WriteElementString("faultstring", ex.Message);
                    xw.WriteElementString("detail", "");
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.WriteEndElement();
            }
            byte[] body = Encoding.UTF8.GetBytes(sb.ToString());
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        private static object Invoke(string method, Func<string, string> arg)
        {
            DataTable version = m_Data.Tables["Version"];
            switch (method)
            {
                case "LoadFlow":
                    // 版本号为空取当前设计，否则取该版本
                    if (arg("versionId") != "")
                    {
                        return FindVersion(arg("versionId"))["FlowXml"];
                    }
                    DataRow design = m_Data.Tables["Design"].Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["ywid"] == arg("ywId"));
                    return design == null ? "" : design["FlowXml"];
                case "SaveFlow":
                    StoreDesign(arg("ywId"), arg("operatorName"), arg("flowXml"));
                    return null;
                case "SubmitFlow":
                    // 保存设计并发布为新版本，新版本为应用版本
                    StoreDesign(arg("ywId"), arg("operatorName"), arg("flowXml"));
                    DataRow[] old = version.Rows.Cast<DataRow>().Where(r => (string)r["ywid"] == arg("ywId")).ToArray();
                    foreach (DataRow r in old)
                    {
                        r["InUse"] = false;
                    }
                    version.Rows.Add(Guid.NewGuid().ToString(), arg("ywId"), arg("operatorName"), DateTime.Now, true, "第" + (old.Length + 1) + "版", arg("flowXml"));
                    return null;
                case "GetAllVersion":
                    DataSet ds = new DataSet("Versions");
                    DataTable dt = version.Clone();
                    dt.Columns.Remove("FlowXml");
                    ds.Tables.Add(dt);
                    foreach (DataRow r in version.Rows.Cast<DataRow>().Where(r => (string)r["ywid"] == arg("ywId")))
                    {
                        dt.Rows.Add(r.ItemArray.Take(dt.Columns.Count).ToArray());
                    }
                    dt.AcceptChanges();
                    return ds;
                case "ReplaceFlowVer":
                    // 该版本成为应用版本，其内容也成为当前设计
                    DataRow use = FindVersion(arg("versionId"));
                    foreach (DataRow r in version.Rows)
                    {
                        if ((string)r["ywid"] == (string)use["ywid"])
                        {
                            r["InUse"] = r == use;
                        }
                    }
                    StoreDesign((string)use["ywid"], (string)use["Operator"], (string)use["FlowXml"]);
                    return 0;
                default:
                    throw new NotSupportedException("不支持的调用: " + method);
            }
        }
        #endregion
    }
}

/*
 * Runs ProcessDefinition's service calls against a FlowService.exe process that FlowServiceFixture
 * starts once for each test class using it. The tests cover saving and reopening a design,
 * submitting versions, putting an older version back in use, and a failing call. Each test uses a
 * fresh random ywid, so tests that share one process and one data file do not see each other's
 * flows.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using WorkFlowDefinition;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 在空闲端口上启动流程服务替身（FlowService.exe，随测试输出），数据文件放在临时目录
    /// </summary>
    public sealed class FlowServiceFixture : IDisposable
    {
        private Process m_Stub;
        private string m_DataFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public FlowServiceFixture()
        {
            TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
            tl.Start();
            int port = ((IPEndPoint)tl.LocalEndpoint).Port;
            tl.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlowService.exe");
            // Standard output is redirected so that the ReadLine below can wait for the process's
            // first line. Without that wait, the first request could arrive before the listener is
            // running.
            m_Stub = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" -port " + port + " -data \"" + m_DataFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // 开始监听后替身打印一行
            m_Stub.StandardOutput.ReadLine();
            // GlobalVars.m_FlowUrl is static, so every service call in this test process goes to
            // this one process. Only port and data are passed, so the URL path is the service's
            // default.
            GlobalVars.m_FlowUrl = "http://localhost:" + port + "/FlowService/FService.asmx";
        }

        public void Dispose()
        {
            // The process is killed and waited on before its data file is deleted.
            m_Stub.Kill();
            m_Stub.WaitForExit();
            File.Delete(m_DataFile);
        }
    }

    public class FlowServiceTests : IClassFixture<FlowServiceFixture>
    {
        /// <summary>
        /// 只有一个步骤的流程，步骤名用来区分内容
        /// </summary>
        static ProcessDefinition Flow(Guid yw, string oper, string step)
        {
            ProcessDefinition pd = new ProcessDefinition(yw, oper);
            RealNode n = new RealNode(pd, Guid.NewGuid(), step, NodeType.Task);
            pd.GraphNode.Add(n.NodeID, n);
            return pd;
        }

        /// <summary>
        /// Loads the current design (empty version) or the given version into a new definition and
        /// returns the name of its node. Single throws if the loaded flow has no node or more than
        /// one.
        /// </summary>
        static string Open(Guid yw, string version)
        {
            ProcessDefinition pd = new ProcessDefinition(yw, null);
            pd.LoadFromDb(version);
            return pd.GraphNode.Values.Single().Name;
        }

        [Fact]
        public void SaveThenOpen_GivesTheSavedDesign_AndNoDesignGivesAnEmptyFlow()
        {
            Guid yw = Guid.NewGuid();
            ProcessDefinition pd = Flow(yw, "张三", "审核");
            ProcessDefinition other = Flow(yw, null, "旧");
            // Nothing is saved yet for this ywid, so loading is expected to drop other's node "旧"
            // and leave the flow empty.
            other.LoadFromDb("");
            Assert.Empty(other.GraphNode);

            pd.Save();
            // LoadFromDb is expected to return the same value that GetIdCode gives on the
            // definition that was saved.
            Assert.Equal(pd.GetIdCode(), other.LoadFromDb(""));
            Assert.Equal("审核", other.GraphNode.Values.Single().Name);
        }

        [Fact]
        public void SubmitTwice_ListsTwoVersions_TheLaterInUse()
        {
            Guid yw = Guid.NewGuid();
            Flow(yw, "张三", "v1").Submit();
            Flow(yw, "李四", "v2").Submit();

            // The business id is passed as an argument, so any definition can list the versions,
            // even one made for Guid.Empty.
            DataTable dt = new ProcessDefinition(Guid.Empty, null).GetAllVersion(yw.ToString());
            // 按 Layer 与 ShowHistory 读取的列名和写法
            Assert.Equal(new[] { "张三", "李四" }, dt.Rows.Cast<DataRow>().Select(r => r["Operator"]));
            // DataTable column lookup by name falls back to a case-insensitive match, so "inuse"
            // and "description" still find their columns. InUse is compared as lower-case text so
            // that either a bool or its string form passes.
            Assert.Equal(new[] { "false", "true" }, dt.Rows.Cast<DataRow>().Select(r => r["inuse"].ToString().ToLower()));
            Assert.Equal(yw, new Guid(dt.Rows[1]["ywid"].ToString()));
            Assert.IsType<DateTime>(dt.Rows[0]["SysDate"]);
            Assert.NotEqual("", dt.Rows[0]["description"]);
            Assert.Equal("v1", Open(yw, dt.Rows[0]["versionid"].ToString()));
            Assert.Equal("v2", Open(yw, dt.Rows[1]["VersionID"].ToString()));
            // An empty version id opens the current design, which the second Submit left as v2.
            Assert.Equal("v2", Open(yw, ""));
        }

        [Fact]
        public void ReplaceFlowVer_PutsTheOlderVersionInUse_AndReopenGivesIt()
        {
            Guid yw = Guid.NewGuid();
            ProcessDefinition pd = Flow(yw, "张三", "v1");
            pd.Submit();
            Flow(yw, "张三", "v2").Submit();
            string v1 = pd.GetAllVersion(yw.ToString()).Rows[0]["VersionID"].ToString();

            // ReplaceFlowVer is expected to return 0, leave v1 as the only version in use, and
            // make v1 the current design again.
            Assert.Equal(0, pd.ReplaceFlowVer(v1));
            DataTable dt = pd.GetAllVersion(yw.ToString());
            Assert.Equal(new[] { true, false }, dt.Rows.Cast<DataRow>().Select(r => (bool)r["InUse"]));
            Assert.Equal("v1", Open(yw, ""));
        }

        [Fact]
        public void UnknownVersion_IsAWebServicesException()
        {
            string id = Guid.NewGuid().ToString();
            ProcessDefinition pd = new ProcessDefinition(Guid.NewGuid(), null);
            // A version id that was never submitted is expected to surface as a
            // WebServicesException whose message contains the id.
            WebServicesException ex = Assert.Throws<WebServicesException>(() => pd.ReplaceFlowVer(id));
            Assert.Contains(id, ex.Message);
        }
    }
}

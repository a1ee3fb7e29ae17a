using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VelvoVo;
using Xunit;

namespace VelvoVo.Tests
{
    public class WebObjectTests
    {
        [Fact]
        public async Task SerialNumberReportReachesServerAsPost()
        {
            using var server = new LoopbackServer();
            Task<HttpListenerContext> received = server.Listener.GetContextAsync();

            // As MainWindow reports the board's serial number.
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            var webObject = new WebObject();
            webObject.sStaticURL = server.Prefix + "ap_register/mb/SN123?b=" + date + "&s=Liveupdate";
            Task<bool> request = Task.Run(() => webObject.WebClientRequest(""));

            HttpListenerContext context = await received.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("/ap_register/mb/SN123?b=" + date + "&s=Liveupdate", context.Request.RawUrl);
            context.Response.Close();
            await request.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>An HttpListener on a loopback port picked at run time.</summary>
    public sealed class LoopbackServer : IDisposable
    {
        public readonly HttpListener Listener = new HttpListener();
        public readonly string Prefix;

        public LoopbackServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Prefix = "http://127.0.0.1:" + port + "/";
            Listener.Prefixes.Add(Prefix);
            Listener.Start();
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}

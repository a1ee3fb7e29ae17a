using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// The stand-ins and GetJSON work in the current folder, which is the same for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelvoVo.Tests
{
    /// <summary>An HttpListener on a loopback port picked at run time.</summary>
    public sealed class LoopbackServer : IDisposable
    {
        public readonly HttpListener Listener = new HttpListener();
        public readonly string Prefix;

        public LoopbackServer()
        {
            Prefix = "http://127.0.0.1:" + FreePort() + "/";
            Listener.Prefixes.Add(Prefix);
            Listener.Start();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Answers the next request with body; gives its method and path with query.</summary>
        public async Task<string> Answer(string body)
        {
            HttpListenerContext context = await Listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return context.Request.HttpMethod + " " + context.Request.RawUrl;
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }

    /// <summary>Runs each test in a new empty current folder.</summary>
    public abstract class InTempFolder : IDisposable
    {
        private readonly string _Previous = Directory.GetCurrentDirectory();
        private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;

        protected InTempFolder()
        {
            Directory.SetCurrentDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_Previous);
            Directory.Delete(_Folder, true);
        }
    }
}

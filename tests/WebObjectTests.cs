/*
 * Checks that WebObject.WebClientRequest POSTs to the address in sStaticURL, with path and query
 * reaching the server unchanged.
 */
using System;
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
            Task<string> answered = server.Answer("");

            // As MainWindow reports the board's serial number.
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            var webObject = new WebObject();
            webObject.sStaticURL = server.Prefix + "ap_register/mb/SN123?b=" + date + "&s=Liveupdate";
            // Runs the request on a pool thread while the awaited Answer takes it; Answer gives up
            // after ten seconds.
            await Task.Run(() => webObject.WebClientRequest(""));

            Assert.Equal("POST /ap_register/mb/SN123?b=" + date + "&s=Liveupdate", await answered);
        }
    }
}

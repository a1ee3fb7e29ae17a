using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VelvoVo;
using Xunit;

namespace VelvoVo.Tests
{
    public class GetJSONTests : InTempFolder
    {
        private const string TwoBanners =
            "[{\"banner\":\"https://banners.example/a.bmp\",\"edate\":\"2099-01-01 00:00:00\"}," +
            "{\"banner\":\"https://banners.example/b.bmp\",\"edate\":\"2099-02-01 00:00:00\"}]";

        // GetJSON's constructor requests the fixed promotion address at once, so the object is
        // made without running it and pointed at the loopback server before refresh() runs. It
        // starts with a stale banner, which refresh() must drop.
        private static GetJSON PointedAt(string url)
        {
            var json = (GetJSON)RuntimeHelpers.GetUninitializedObject(typeof(GetJSON));
            json.image_infos = new List<image_info> { new image_info() };
            json.sStaticURL = url;
            return json;
        }

        // Runs refresh() against a loopback server that gives answer; returns the request it got
        // and the banners that refresh() read.
        private static async Task<(string request, List<image_info> banners)> Refresh(string answer)
        {
            using var server = new LoopbackServer();
            Task<string> answered = server.Answer(answer);
            GetJSON json = PointedAt(server.Prefix + "api/promotion?");
            await Task.Run(json.refresh);
            return (await answered, json.image_infos);
        }

        [Fact]
        public async Task RefreshPostsTheCountryAndReadsTheBanners()
        {
            // On Linux the path as written is a file of that name in the current folder.
            File.WriteAllText("C:\\PELRAVEL\\VelvoVo\\VelvoVo.cfg", "[Register]\nCountry=TW\n");
            var (request, banners) = await Refresh(TwoBanners);

            Assert.Equal("POST /api/promotion?product_line=mb&country=TW", request);
            Assert.Equal(new[] { "https://banners.example/a.bmp", "https://banners.example/b.bmp" }, banners.Select(i => i.banner));
            Assert.Equal("2099-02-01 00:00:00", banners[1].edate);
        }

        [Fact]
        public async Task RefreshWithoutCountryPostsOnlyTheProductLine()
        {
            Assert.Equal("POST /api/promotion?product_line=mb", (await Refresh("[]")).request);
        }

        [Fact]
        public async Task AnswerThatIsNotJsonLeavesNoBanners()
        {
            Assert.Empty((await Refresh("<html>busy</html>")).banners);
        }

        [Fact]
        public void NoServerLeavesNoBanners()
        {
            GetJSON json = PointedAt("http://127.0.0.1:" + LoopbackServer.FreePort() + "/api/promotion?");
            json.refresh();
            Assert.Empty(json.image_infos);
        }
    }
}

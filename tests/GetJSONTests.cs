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
        // made without it and pointed at the loopback server before refresh() runs.
        private static GetJSON PointedAt(string url)
        {
            var json = (GetJSON)RuntimeHelpers.GetUninitializedObject(typeof(GetJSON));
            json.image_infos = new List<image_info> { new image_info() };
            json.sStaticURL = url;
            return json;
        }

        private static async Task<string> Refresh(string answer, List<image_info> got = null)
        {
            using var server = new LoopbackServer();
            Task<string> answered = server.Answer(answer);
            GetJSON json = PointedAt(server.Prefix + "api/promotion?");
            await Task.Run(json.refresh);
            got?.AddRange(json.image_infos);
            return await answered;
        }

        [Fact]
        public async Task RefreshPostsTheCountryAndReadsTheBanners()
        {
            // On Linux the path as written is a file of that name in the current folder.
            File.WriteAllText("C:\\PELRAVEL\\VelvoVo\\VelvoVo.cfg", "[Register]\nCountry=TW\n");
            var got = new List<image_info>();

            Assert.Equal("POST /api/promotion?product_line=mb&country=TW", await Refresh(TwoBanners, got));
            Assert.Equal(new[] { "https://banners.example/a.bmp", "https://banners.example/b.bmp" }, got.Select(i => i.banner));
            Assert.Equal("2099-02-01 00:00:00", got[1].edate);
        }

        [Fact]
        public async Task RefreshWithoutCountryPostsOnlyTheProductLine()
        {
            Assert.Equal("POST /api/promotion?product_line=mb", await Refresh("[]"));
        }

        [Fact]
        public async Task AnswerThatIsNotJsonLeavesNoBanners()
        {
            var got = new List<image_info>();
            await Refresh("<html>busy</html>", got);
            Assert.Empty(got);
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

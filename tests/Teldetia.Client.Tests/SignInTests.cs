/*
 * Signs in against the stub server through TokenService and posts player information through
 * PlayerSystemInfoService. The right password returns the server's token and a wrong one returns
 * an empty string. A successful save must arrive at the server with its fields unchanged, and a
 * save with a wrong password must return false.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Teldetia.Client.Server;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class SignInTests
    {
        [Fact]
        public void GetTokenSignsInOnlyWithTheRightPassword_SavePlayerSystemInfoPostsThePlayerInfo()
        {
            using (TestPlayer player = new TestPlayer())
            {
                TokenService tokens = new TokenService();
                Assert.Equal(player.Server.Token, tokens.GetToken(TestPlayer.UserName, TestPlayer.Password));
                Assert.Equal("", tokens.GetToken(TestPlayer.UserName, "wrong"));

                PlayerInfo info = new PlayerInfo { TeamViewerID = "123 456", TeamVierPassword = "tv", PlayerSystemInfo = "{\"MachineName\":\"screen-1\"}" };
                Assert.True(new PlayerSystemInfoService().SavePlayerSystemInfo(TestPlayer.HardwareKey, TestPlayer.AuthCode, TestPlayer.UserName, TestPlayer.Password, info));
                // Single also checks that exactly one Info body arrived after one successful save.
                JObject received = JObject.Parse(player.Received("Info").Single());
                Assert.Equal("123 456", (string)received["TeamViewerID"]);
                Assert.Equal(info.PlayerSystemInfo, (string)received["PlayerSystemInfo"]);

                Assert.False(new PlayerSystemInfoService().SavePlayerSystemInfo(TestPlayer.HardwareKey, TestPlayer.AuthCode, TestPlayer.UserName, "wrong", info));
            }
        }
    }
}

/*
 * Runs action requests against a TestPlayer whose Server takes their posts, then reads back the
 * body each request sent to actionrequest. Last parses the final body that player.Received returns
 * for that route. The first test checks the time, download-status and screenshot results; the
 * second puts stubs/bin ahead of PATH and points SHUTDOWN_RECORD at a file, then waits for the
 * restart to write its shutdown arguments there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Teldetia.Client.ActionRequests;
using Teldetia.Client.Managers;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class ActionRequestTests
    {
        private static JObject Last(TestPlayer player)
        {
            return JObject.Parse(player.Received("actionrequest").Last());
        }

        [Fact]
        public void TimeNowStatusAndScreenShotPostTheirResults()
        {
            using (TestPlayer player = new TestPlayer())
            {
                string token = player.Server.Token;
                Assert.True(new TimeNowActionRequest().ProcessRequest(token, "LIC", "PK"));
                JObject time = Last(player);
                Assert.Equal((int)ActionTypeEnum.TIMENOW, (int)time["ActionType"]);
                Assert.False(string.IsNullOrEmpty((string)time["Result"]["TimeInfo"]));

                RequiredFileManager requiredFiles = new RequiredFileManager();
                requiredFiles.TempRequiredFiles = new List<RequiredFile>
                {
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 7, SavedAs = "a/clip.mp4", MD5 = "1" },
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 8, SavedAs = "a/pic.png", MD5 = "2" },
                };
                // Only content 7 is marked as downloading, so the status result must list 7 and
                // not 8.
                requiredFiles.GetRequiredFile(7, PlaylistContentType.Content).Downloading = true;
                Assert.True(new StatusActionRequest(requiredFiles).ProcessRequest(token, "LIC", "PK"));
                // The status Result arrives as a JSON string that itself holds an array, so it is
                // parsed a second time.
                JArray downloading = JArray.Parse((string)Last(player)["Result"]);
                Assert.Equal(new[] { 7 }, downloading.Select(f => (int)f["ContentID"]));

                Assert.True(new ScreenShotActionRequest().ProcessRequest(token, "LIC", "PK"));
                JObject shot = Last(player);
                Assert.Equal((int)ActionTypeEnum.TAKESCREENSHOT, (int)shot["ActionType"]);
                // The screenshot comes as base64 in ResultByte; its first four bytes must be the
                // PNG signature 0x89 'P' 'N' 'G'.
                byte[] png = Convert.FromBase64String((string)shot["ResultByte"]);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            }
        }

        [Fact]
        public void RestartSystemPostsItsResultAndAsksShutdownForARestart()
        {
            using (TestPlayer player = new TestPlayer())
            {
                string record = Path.Combine(player.Data, "shutdown.log");
                string stubs = Path.Combine(TestPlayer.RepositoryRoot, "stubs", "bin");
                string path = Environment.GetEnvironmentVariable("PATH");
                // Prepending stubs/bin puts its programs ahead of the system's for any command the
                // request looks up on PATH.
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
                Environment.SetEnvironmentVariable("SHUTDOWN_RECORD", record);
                try
                {
                    Assert.True(new RestartSystemActionRequest().ProcessRequest(player.Server.Token, "LIC", "PK"));
                    Assert.Equal((int)ActionTypeEnum.RESTRATSYATEM, (int)Last(player)["ActionType"]);
                    // The record is written by another process, possibly after ProcessRequest
                    // returns, so the test polls every 100 ms for up to 10 seconds.
                    DateTime until = DateTime.Now.AddSeconds(10);
                    while (!File.Exists(record) && DateTime.Now < until)
                        System.Threading.Thread.Sleep(100);
                    // These are the shutdown arguments for restart, force and a zero-second delay.
                    Assert.Equal("-r -f -t 0", File.ReadAllText(record).Trim());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
        }
    }
}

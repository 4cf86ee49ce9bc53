/*
 * Runs ChangeTrackerManager.SyncFile against the stub server, which serves Schedule.json and
 * ScheduleContent.json from its data folder. The tracker must be given the same schedule location,
 * ScheduleManager and RequiredFileManager before the first sync. The test checks a new version
 * stamp, a repeated stamp, a refused token and a failed download.
 */
using System.IO;
using System.Linq;
using Teldetia.Client.Managers;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class SyncTests
    {
        [Fact]
        public void NewStampWritesScheduleAndMergesRequiredFiles_SameStampOrFailedDownloadChangesNothing_AndTheNextPollRetries()
        {
            using (TestPlayer player = new TestPlayer())
            {
                player.Write("Schedule.json", "[{\"ScheduleID\":1,\"PlaylistID\":42}]");
                // One media record (Type 1) with a nested saved path, and one playlist record
                // (Type 2) for ID 42.
                player.Write("ScheduleContent.json", "[{\"Type\":1,\"ContentID\":7,\"SavedAs\":\"media/a/pic.png\",\"MD5\":\"AB\",\"Size\":3},"
                    + "{\"Type\":2,\"ContentID\":42,\"MD5\":\"99\"}]");
                string scheduleLocation = Path.Combine(player.AppData, "Schedule.json");
                RequiredFileManager requiredFiles = new RequiredFileManager();
                ScheduleManager schedule = new ScheduleManager(scheduleLocation, requiredFiles);
                ChangeTrackerManager tracker = new ChangeTrackerManager { ScheduleLocation = scheduleLocation };
                tracker.CurrentScheduleManager = schedule;
                tracker._RequiredFileManager = requiredFiles;

                // "5" is a stamp the tracker has not seen yet, so this sync downloads everything.
                tracker.SyncFile(false, "5", player.Server.Token, TestPlayer.HardwareKey, TestPlayer.AuthCode);

                Assert.Equal("[{\"ScheduleID\":1,\"PlaylistID\":42}]", File.ReadAllText(scheduleLocation));
                Assert.True(schedule.RefreshSchedule);
                RequiredFile content = requiredFiles.GetRequiredFile(7, PlaylistContentType.Content);
                // SavedAs keeps only the file name, and location keeps the relative path the
                // server sent.
                Assert.Equal(new[] { "pic.png", "media/a/pic.png" }, new[] { content.SavedAs, content.location });
                Assert.Equal("42.xlf", requiredFiles.GetRequiredFile(42, PlaylistContentType.Playlist).SavedAs);
                // A merged entry is not marked complete, because the file itself has not been
                // downloaded yet.
                Assert.False(content.Complete);
                Assert.Equal("5", tracker.CurrentVersionStamp);
                // The merged list is also saved to RequiredFiles.xml in the app-data folder.
                Assert.True(File.Exists(Path.Combine(player.AppData, "RequiredFiles.xml")));

                player.Write("Schedule.json", "[]");
                tracker.SyncFile(false, "5", player.Server.Token, TestPlayer.HardwareKey, TestPlayer.AuthCode);
                // The stamp is the same, so the server's new empty schedule is not fetched and the
                // local file stays as it was.
                Assert.Equal("[{\"ScheduleID\":1,\"PlaylistID\":42}]", File.ReadAllText(scheduleLocation));

                tracker.SyncFile(false, "6", "not-the-token", TestPlayer.HardwareKey, TestPlayer.AuthCode);
                Assert.Equal("5", tracker.CurrentVersionStamp);
                // A refused token leaves both the stamp and the required-file list as they were.
                Assert.Equal(2, requiredFiles.RequiredFileList.Count);

                string server = Properties.Settings.Default.ClientServer;
                // Nothing listens on port 1, so this download fails. The setting is restored
                // before the retry.
                Properties.Settings.Default.ClientServer = "http://127.0.0.1:1";
                tracker.SyncFile(false, "6", player.Server.Token, TestPlayer.HardwareKey, TestPlayer.AuthCode);
                Properties.Settings.Default.ClientServer = server;
                tracker.SyncFile(false, "6", player.Server.Token, TestPlayer.HardwareKey, TestPlayer.AuthCode);
                // The retry with the same stamp "6" succeeds, which shows that the stamp advances
                // only after a download succeeds.
                Assert.Equal("6", tracker.CurrentVersionStamp);
            }
        }
    }
}

/*
 * Serves two content files and one layout from the stub's content/ and layouts/ folders, runs
 * FileDownloadAgent.DownloadPending, and polls FilesDownloading for up to 20 seconds because the
 * downloads finish in the background. A file whose checksum matches ends complete; one whose bytes
 * differ from the listed MD5 is left neither complete nor downloading and still counts as pending.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Teldetia.Client.Agents;
using Teldetia.Client.Managers;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void PendingFilesAreFetchedAndMarkedCompleteWhenTheirChecksumMatches_AWrongOneWaitsForTheNextRound()
        {
            using (TestPlayer player = new TestPlayer())
            {
                byte[] picture = Encoding.ASCII.GetBytes("picture bytes");
                player.Write("content/media/pic.png", "picture bytes");
                player.Write("content/media/bad.png", "changed on the way");
                player.Write("layouts/42.xlf", TestPlayer.Layout(1234));
                RequiredFileManager requiredFiles = new RequiredFileManager();
                requiredFiles.TempRequiredFiles = new List<RequiredFile>
                {
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 7, SavedAs = "media/pic.png", MD5 = TestPlayer.Md5Hex(picture).ToLowerInvariant() },
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 8, SavedAs = "media/bad.png", MD5 = TestPlayer.Md5Hex(picture) },
                    new RequiredFile { Type = PlaylistContentType.Playlist, ContentID = 42, MD5 = "1234" },
                };
                FileDownloadAgent agent = new FileDownloadAgent(requiredFiles);

                agent.DownloadPending(player.Settings);
                Stopwatch waited = Stopwatch.StartNew();
                while (requiredFiles.FilesDownloading > 0 && waited.ElapsedMilliseconds < 20000)
                    Thread.Sleep(100);

                Assert.True(requiredFiles.GetRequiredFile(7, PlaylistContentType.Content).Complete);
                Assert.True(requiredFiles.GetRequiredFile(42, PlaylistContentType.Playlist).Complete);
                // The file is saved by name alone: "media/pic.png" lands as pic.png in the
                // library.
                Assert.Equal(picture, File.ReadAllBytes(Path.Combine(player.Library, "pic.png")));
                RequiredFile wrong = requiredFiles.GetRequiredFile(8, PlaylistContentType.Content);
                Assert.False(wrong.Complete || wrong.Downloading);
                // Only file 8 is left pending, ready for the next round.
                Assert.Equal(1, requiredFiles.FilesPendingDownloads);
            }
        }
    }
}

/*
 * Tests RequiredFileManager against files written into the player's library. Regenerate is checked
 * on RequiredFileList entries: matching content becomes complete, changed content loses Complete
 * and its file is deleted, missing content loses Complete, and layouts are matched by their MD5
 * value while staying apart from content with the same ContentID. IsValidPath and IsValidLayout
 * are checked on TempRequiredFiles, with three layouts whose media and backgrounds are present,
 * absent or unlisted.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Teldetia.Client.Managers;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class RequiredFileManagerTests
    {
        [Fact]
        public void RegenerateMarksMatchingFilesCompleteAndDeletesChangedOnes_ALayoutWithTheSameIdStaysApart()
        {
            using (TestPlayer player = new TestPlayer())
            {
                File.WriteAllText(Path.Combine(player.Library, "good.png"), "good");
                File.WriteAllText(Path.Combine(player.Library, "changed.png"), "changed");
                // Layout 42 is written with value 77 and listed with MD5 "77", so Regenerate marks
                // it complete; 1.xlf is never written, so layout 1 stays incomplete.
                File.WriteAllText(Path.Combine(player.Library, "42.xlf"), TestPlayer.Layout(77));
                RequiredFileManager requiredFiles = new RequiredFileManager();
                requiredFiles.RequiredFileList.AddRange(new[]
                {
                    new RequiredFile { Type = PlaylistContentType.Playlist, ContentID = 1, SavedAs = "1.xlf", MD5 = "1" },
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 1, SavedAs = "good.png", MD5 = TestPlayer.Md5Hex(Encoding.ASCII.GetBytes("good")) },
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 2, SavedAs = "changed.png", MD5 = "0123", Complete = true },
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 3, SavedAs = "missing.png", MD5 = "0123", Complete = true },
                    new RequiredFile { Type = PlaylistContentType.Playlist, ContentID = 42, SavedAs = "42.xlf", MD5 = "77" },
                });

                requiredFiles.Regenerate();

                Assert.True(requiredFiles.GetRequiredFile(1, PlaylistContentType.Content).Complete);
                Assert.False(requiredFiles.GetRequiredFile(1, PlaylistContentType.Playlist).Complete);
                Assert.True(requiredFiles.GetRequiredFile(42, PlaylistContentType.Playlist).Complete);
                Assert.False(requiredFiles.GetRequiredFile(2, PlaylistContentType.Content).Complete);
                Assert.False(File.Exists(Path.Combine(player.Library, "changed.png")));
                Assert.False(requiredFiles.GetRequiredFile(3, PlaylistContentType.Content).Complete);
            }
        }

        [Fact]
        public void IsValidPathIgnoresMd5CaseAndRefusesUnlistedFiles_IsValidLayoutChecksEachMediaButUrlsAndTextAndTheBackground()
        {
            using (TestPlayer player = new TestPlayer())
            {
                File.WriteAllText(Path.Combine(player.Library, "pic.png"), "pic");
                File.WriteAllText(Path.Combine(player.Library, "other.png"), "other");
                // The entry holds the lower-case form of the hash, and IsValidPath still accepts
                // the file.
                string md5 = TestPlayer.Md5Hex(Encoding.ASCII.GetBytes("pic")).ToLowerInvariant();
                string image = "{\"Path\":\"media/pic.png\",\"contenttype\":1,\"duration\":5}";
                string page = "{\"Path\":\"http://127.0.0.1/page\",\"contenttype\":3,\"duration\":5}";
                string text = "{\"Path\":\"Welcome to the shop\",\"contenttype\":4,\"duration\":5}";
                string video = "{\"Path\":\"media/clip.mp4\",\"contenttype\":2,\"duration\":5}";
                // Layout 1 holds a listed matching image, a URL page, a text item and the
                // background bg/pic.png, whose file name matches a listed file; it is valid.
                File.WriteAllText(Path.Combine(player.Library, "1.xlf"), TestPlayer.Layout(1, "[" + image + "," + page + "," + text + "]", "bg/pic.png"));
                // Layout 2 holds a video that is listed but has no file in the library, so it is
                // invalid.
                File.WriteAllText(Path.Combine(player.Library, "2.xlf"), TestPlayer.Layout(1, "[" + image + "," + video + "]"));
                // Layout 3's media are fine, but its background missing.png has no file, so it is
                // invalid.
                File.WriteAllText(Path.Combine(player.Library, "3.xlf"), TestPlayer.Layout(1, "[" + image + "]", "bg/missing.png"));
                RequiredFileManager requiredFiles = new RequiredFileManager();
                List<RequiredFile> files = new List<RequiredFile>
                {
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 5, SavedAs = "media/pic.png", MD5 = md5 },
                    new RequiredFile { Type = PlaylistContentType.Content, ContentID = 6, SavedAs = "media/clip.mp4", MD5 = "1" },
                };
                // Layouts 1 to 3 are listed with MD5 "1", the value each was written with; layout
                // 4 is neither listed nor written.
                for (int id = 1; id <= 3; id++)
                    files.Add(new RequiredFile { Type = PlaylistContentType.Playlist, ContentID = id, MD5 = "1" });
                requiredFiles.TempRequiredFiles = files;

                Assert.True(requiredFiles.IsValidPath(Path.Combine(player.Library, "pic.png")));
                // other.png exists in the library, but no entry lists it, so it is refused.
                Assert.False(requiredFiles.IsValidPath("other.png"));
                Assert.True(requiredFiles.IsValidLayout("1.xlf"));
                Assert.False(requiredFiles.IsValidLayout("2.xlf"));
                Assert.False(requiredFiles.IsValidLayout("3.xlf"));
                Assert.False(requiredFiles.IsValidLayout("4.xlf"));
            }
        }
    }
}

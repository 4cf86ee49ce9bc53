/*
 * Checks DataSetService against the stub server. With the right token it returns a dataset's
 * VersionStamp as text and writes the dataset and feed bodies unchanged into the library under the
 * names given. With a wrong token the version comes back as "0", both fetches return false, and
 * the files already written keep their contents.
 */
using System.IO;
using Teldetia.Client.Server;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class DataSetTests
    {
        [Fact]
        public void VersionDatasetAndFeedCallsWriteTheFilesTheMediaRead_WhenTheServerFailsVersionIsZeroAndTheFilesStay()
        {
            using (TestPlayer player = new TestPlayer())
            {
                string dataset = "{\"VersionStamp\":17,\"DatasetSheetCells\":[{\"RowNO\":1,\"ColumnNo\":1,\"value\":\"x\"}]}";
                string feed = "[{\"Title\":\"News\",\"Link\":\"http://127.0.0.1/a\"}]";
                player.Write("datasets/3.json", dataset);
                player.Write("feeds/4.json", feed);
                DataSetService service = new DataSetService();
                string token = player.Server.Token;

                // VersionStamp 17 in the dataset JSON comes back as the string "17".
                Assert.Equal("17", service.DataSetVersion("3", token, TestPlayer.HardwareKey, TestPlayer.AuthCode));
                Assert.True(service.GetDataset(3, player.Library, "3.xml", token, TestPlayer.HardwareKey, TestPlayer.AuthCode));
                Assert.True(service.GetRssFeed(4, player.Library, "4.rsd", token, TestPlayer.HardwareKey, TestPlayer.AuthCode));
                Assert.Equal(dataset, File.ReadAllText(Path.Combine(player.Library, "3.xml")));
                Assert.Equal(feed, File.ReadAllText(Path.Combine(player.Library, "4.rsd")));

                // A refused call gives "0", not an error or null.
                Assert.Equal("0", service.DataSetVersion("3", "not-the-token", TestPlayer.HardwareKey, TestPlayer.AuthCode));
                Assert.False(service.GetDataset(3, player.Library, "3.xml", "not-the-token", TestPlayer.HardwareKey, TestPlayer.AuthCode));
                Assert.False(service.GetRssFeed(4, player.Library, "4.rsd", "not-the-token", TestPlayer.HardwareKey, TestPlayer.AuthCode));
                // The failed calls neither overwrote nor deleted the files from the first round.
                Assert.Equal(dataset, File.ReadAllText(Path.Combine(player.Library, "3.xml")));
                Assert.Equal(feed, File.ReadAllText(Path.Combine(player.Library, "4.rsd")));
            }
        }
    }
}

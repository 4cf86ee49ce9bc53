/*
 * Records stats through one StatLog and sends them through a second instance, so recorded stats
 * must be shared between instances. A send that is refused must keep its stats for the next send.
 */
using System;
using Teldetia.Client.LogManger;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class StatTests
    {
        [Fact]
        public void RecordedStatsReachTheServer_RefusedOnesGoOnTheNextSend()
        {
            using (TestPlayer player = new TestPlayer())
            {
                StatLog window = new StatLog();
                window.RecordStat(new Stat { StatType = StatType.Layout, ScheduleID = 3, PlaylistID = 42, FromDate = DateTime.Now, TodDate = DateTime.Now });
                StatLog worker = new StatLog();

                // With a wrong token the send returns false, nothing reaches the server, and the
                // Layout stat stays queued.
                Assert.False(worker.SendStats("not-the-token", TestPlayer.HardwareKey, TestPlayer.AuthCode));
                Assert.Empty(player.Received("Stat"));

                window.RecordStat(new Stat { StatType = StatType.Media, ScheduleID = 3, PlaylistID = 42, FromDate = DateTime.Now, TodDate = DateTime.Now });
                Assert.True(worker.SendStats(player.Server.Token, TestPlayer.HardwareKey, TestPlayer.AuthCode));
                // This second send has nothing new to deliver. It still returns true, but no
                // second body is posted.
                Assert.True(worker.SendStats(player.Server.Token, TestPlayer.HardwareKey, TestPlayer.AuthCode));

                string[] received = player.Received("Stat");
                Assert.Single(received);
                // The single body holds two stats: the one the server refused earlier and the
                // Media stat recorded since.
                Assert.Equal(2, Newtonsoft.Json.Linq.JArray.Parse(received[0]).Count);
                Assert.Contains("\"PlaylistID\":42", received[0]);
            }
        }
    }
}

/*
 * Tests how ScheduleManager picks the layout to play from a Schedule.json written to disk. Entry
 * builds one schedule record whose start and end times are offsets in hours from now. Manager puts
 * layout files in the library, hands the manager a list of required playlists, and writes the
 * schedule before it builds the manager. Each test then rewrites the file and checks the result
 * through CheckSchedule, CurrentLayout and NextLayout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Teldetia.Client.Managers;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class ScheduleTests
    {
        private static string Entry(int scheduleId, int playlistId, int priority, double fromHours, double toHours, bool isDefault = false, bool playerOff = false)
        {
            // The "s" format gives sortable local times such as 2024-01-01T10:00:00, and booleans
            // are written as lowercase JSON literals because bool.ToString would give "True". For
            // example, fromHours -1 and toHours 1 make a window that contains the present moment.
            return string.Format("{{\"ScheduleID\":{0},\"PlaylistID\":{1},\"Schedulepriority\":{2},\"StartDateTime\":\"{3:s}\",\"EndDateTime\":\"{4:s}\",\"IsDefault\":{5},\"IsPlayerOnoff\":{6}}}",
                scheduleId, playlistId, priority, DateTime.Now.AddHours(fromHours), DateTime.Now.AddHours(toHours), isDefault ? "true" : "false", playerOff ? "true" : "false");
        }

        /// <summary>
        /// A schedule manager over a library that holds valid layouts 1 to 5 (layout 6 is listed but missing).
        /// </summary>
        private static ScheduleManager Manager(TestPlayer player, string location, params string[] entries)
        {
            RequiredFileManager requiredFiles = new RequiredFileManager();
            List<RequiredFile> files = new List<RequiredFile>();
            for (int id = 1; id <= 6; id++)
            {
                files.Add(new RequiredFile { Type = PlaylistContentType.Playlist, ContentID = id, MD5 = "1" });
                // ID 6 has no .xlf file, so an entry pointing at playlist 6 cannot play whatever
                // its priority.
                if (id <= 5)
                    File.WriteAllText(Path.Combine(player.Library, id + ".xlf"), TestPlayer.Layout(1));
            }
            requiredFiles.TempRequiredFiles = files;
            // The file must exist before the constructor runs, because the manager receives only
            // its location.
            ScheduleManager.WriteScheduleJsonToDisk(location, "[" + string.Join(",", entries) + "]");
            return new ScheduleManager(location, requiredFiles);
        }

        [Fact]
        public void HighestPriorityValidEntryInItsWindowPlays_EqualOnesTakeTurns()
        {
            using (TestPlayer player = new TestPlayer())
            {
                string location = Path.Combine(player.AppData, "Schedule.json");
                ScheduleManager schedule = Manager(player, location,
                    Entry(10, 1, 1, -1, 1), Entry(20, 2, 5, -1, 1), Entry(30, 3, 5, -1, 1),
                    Entry(40, 6, 9, -1, 1), Entry(50, 4, 9, 1, 2), Entry(60, 5, 9, -2, -1));

                // Entries 10, 20, 30 and 40 are in their windows; 50 starts in an hour and 60
                // ended an hour ago. Entry 40 has the top priority (9) but its layout 6 is
                // missing, so priority 5 wins and 20 and 30 alternate. CheckSchedule returns true
                // because the layout changed.
                Assert.True(schedule.CheckSchedule());
                Assert.Equal("2.xlf", schedule.CurrentLayout.LayoutPath);
                Assert.Equal("3.xlf", schedule.NextLayout().LayoutPath);
                Assert.Equal("2.xlf", schedule.NextLayout().LayoutPath);
                // Nothing changed since the last check, so this returns false.
                Assert.False(schedule.CheckSchedule());

                ScheduleManager.WriteScheduleJsonToDisk(location, "[" + Entry(10, 1, 1, -1, 1) + "]");
                // The test expects NextLayout to follow the rewritten file at once, but
                // CheckSchedule to report the change only after RefreshSchedule is set.
                Assert.Equal("1.xlf", schedule.NextLayout().LayoutPath);
                schedule.RefreshSchedule = true;
                Assert.True(schedule.CheckSchedule());
            }
        }

        [Fact]
        public void WithNothingInItsWindowDefaultsPlay_ThenNothing_AndPlayerOffComesFirst()
        {
            using (TestPlayer player = new TestPlayer())
            {
                string location = Path.Combine(player.AppData, "Schedule.json");
                // The only regular entry starts in an hour. Both defaults ended hours ago, yet the
                // test expects a default to play anyway. Layout 6 is missing, so layout 4 is the
                // only one that can be chosen.
                ScheduleManager schedule = Manager(player, location, Entry(10, 1, 1, 1, 2), Entry(20, 4, 0, -5, -4, isDefault: true), Entry(30, 6, 0, -5, -4, isDefault: true));
                schedule.CheckSchedule();
                Assert.Equal("4.xlf", schedule.CurrentLayout.LayoutPath);
                Assert.Equal("4.xlf", schedule.NextLayout().LayoutPath);

                ScheduleManager.WriteScheduleJsonToDisk(location, "[" + Entry(10, 1, 1, 1, 2) + "]");
                Assert.True(schedule.CheckSchedule());
                // When no entry and no default can play, the expected layout path is built from ID
                // 0.
                Assert.Equal("0.xlf", schedule.CurrentLayout.LayoutPath);

                ScheduleManager.WriteScheduleJsonToDisk(location, "[" + Entry(10, 1, 9, -1, 1) + "," + Entry(70, 0, 0, -1, 1, playerOff: true) + "]");
                Assert.True(schedule.CheckSchedule());
                // The player-off entry has priority 0, yet the test expects it to beat the
                // priority-9 entry in the same window.
                Assert.True(schedule.CurrentLayout.IsPlayerOnoff);
            }
        }
    }
}

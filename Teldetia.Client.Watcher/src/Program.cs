using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;

using log4net;
using log4net.Config;
using log4net.Layout;
using log4net.Appender;


namespace Teldetia.Client.Watcher
{
    class Program
    {

        private static TimeSpan _restartSpan;
        private static string _processName;

        private static readonly ProcessStartInfo _exeFile;


        static void Main(string[] param)
        {
            // Configures log4net with a console appender only, so log lines go to the same console
            // as the printed home path.
            log4net.Config.BasicConfigurator.Configure();
            var log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                // Quotes are stripped so a quoted install path still works. With no argument,
                // param[0] throws, and the error is logged below.
                string home = param[0].Replace("\"", "");

                string processName = "Teldetia.Client";
                // For example, the argument C:\Teldetia gives C:\Teldetia\app\Teldetia.Client.exe.
                // GetProcessesByName takes the name without ".exe".
                string programName = home + @"\app\Teldetia.Client.exe";

                Console.WriteLine(home);

                checkProcessStatus(processName, programName);
            }
            catch (Exception ex)
            {
                // This catches argument errors and anything thrown outside checkProcessStatus,
                // whose own errors are caught there.
                log.Error(ex);
            }
        }



        /// <summary>
        /// Kills hung copies and copies older than _restartSpan. A new copy is started only when no
        /// process had the name, or when the running count drops to zero.
        /// </summary>
        public static void checkProcessStatus(string processName,string programName)
        {
            // Time span is required to restart process
            //Thought by weeks might the better option
            //days is more specific
            _restartSpan = new TimeSpan(0, 24, 0, 0);  
            var log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

             try
              {
                  // Gets all the process that matches the process name
                  Process[] processes = Process.GetProcessesByName(processName);

                  // If we have any processes with the name of the player
                  if (processes.Any())
                  {
                      // Count the amount of processes runing
                      // Only needed to make sure we don't spawn one to many
                      int numberOfProcess = processes.Count();

                      // Loop through all instances of the process
                      foreach (var player in processes)
                      {

                          // If the player window have stopped responding
                          // Kill this proccess
                          if (!(player.Responding))
                          {
                              player.Kill();
                              numberOfProcess--;
                          }
                          else
                          {
                              // Good for long running memory processes
                              // Checs if the player have been running for the amount of time we allow
                              if (DateTime.Now - player.StartTime > _restartSpan)
                              {
                                  // Kill the player
                                  player.Kill();
                                  // Decrement count
                                  numberOfProcess--;
                              }
                          }
                      }

                      // If we don't have any more process running after we are doing checking
                      // We start a new instance of the player
                      if (!(numberOfProcess == 0))
                          return;

                  }

                  // The exe path is handed to explorer.exe, so the shell launches the client and
                  // Process.Start returns without waiting for it.
                  var explorer = new ProcessStartInfo();
                  explorer.FileName = "explorer.exe";
                  explorer.Arguments = programName;
                  Process.Start(explorer);

                  log.Info("Process" + processName + "started" + DateTime.Now);
              }
              catch (Exception ex)
              {
                  // Only the message is logged here; the stack trace is dropped, unlike in Main.
                  log.Error("error on :" + ex.Message);
              }

        }
    }
}

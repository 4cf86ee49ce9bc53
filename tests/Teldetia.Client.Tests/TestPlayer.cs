/*
 * Sets up each test with its own temporary folders (data for the stub server, library, and config
 * for app data) and a StubServer on a free loopback port. It points the player's process-wide
 * settings at the server and the library. Because those settings and the environment variable
 * belong to the whole process, the assembly turns off parallel test runs. Dispose stops the server
 * and deletes the temporary folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Teldetia.ServerStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Teldetia.Client.Tests
{
    /// <summary>
    /// What each test of the player works in: a server stand-in on 127.0.0.1 serving a fresh data
    /// folder, the player's settings pointed at it, a fresh library folder and a fresh %APPDATA%.
    /// </summary>
    public class TestPlayer : IDisposable
    {
        /// <summary>
        /// The stub server accepts these credentials, and tests pass the same values to the client
        /// services.
        /// </summary>
        public const string UserName = "player@teldetia.test";
        public const string Password = "secret";
        public const string HardwareKey = "HW1";
        public const string AuthCode = "AUTH1";

        public readonly string Root;
        public readonly string Data;
        public readonly string Library;
        public readonly string AppData;
        public readonly StubServer Server;

        public TestPlayer()
        {
            // The "N" format gives 32 hex digits without hyphens, so every instance gets its own
            // folder.
            string root = Root = Path.Combine(Path.GetTempPath(), "teldetia-" + Guid.NewGuid().ToString("N"));
            Data = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;
            Library = Directory.CreateDirectory(Path.Combine(root, "library")).FullName;
            // On Unix, .NET takes the ApplicationData folder from XDG_CONFIG_HOME, which moves the
            // player's app data into config/TeldeTia.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            AppData = Directory.CreateDirectory(Path.Combine(root, "config", "TeldeTia")).FullName;

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Binding to port 0 lets the operating system choose a free port. That port number is
            // read and then released so the stub server can bind it.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StubServer(port, Data, UserName, Password);
            Server.Start();
            // These settings are shared by the whole process, and each new TestPlayer overwrites
            // them.
            Properties.Settings.Default.ClientServer = "http://127.0.0.1:" + port;
            Properties.Settings.Default.LibraryPath = Library;
        }

        /// <summary>
        /// The project's root, the folder that holds Teldetia.slnx.
        /// </summary>
        public static string RepositoryRoot
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                // Walks upward from the test binaries. TrimEnd is needed because BaseDirectory
                // ends with a separator, and without it GetDirectoryName would return the same
                // folder.
                while (!File.Exists(Path.Combine(folder, "Teldetia.slnx")))
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                return folder;
            }
        }

        public TeldeTiaSettings Settings
        {
            // Each read builds a new settings object, so changes to one instance are not kept.
            get { return new TeldeTiaSettings { HardwareKey = HardwareKey, AuthorizationCode = AuthCode, token = Server.Token, userName = UserName, password = Password }; }
        }

        public void Write(string relativePath, string text)
        {
            string path = Path.Combine(Data, relativePath);
            // Creates any subfolders, so paths such as "media/a/pic.png" can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// The bodies the stand-in received on one route ("Stat", "Info", "actionrequest"), oldest first.
        /// </summary>
        public string[] Received(string route)
        {
            string folder = Path.Combine(Data, "received");
            if (!Directory.Exists(folder))
                return new string[0];
            string[] files = Directory.GetFiles(folder, route + "-*.json");
            // Files are named like Stat-2.json and sorted by their number, because a text sort
            // would put Stat-10 before Stat-2.
            Array.Sort(files, (a, b) => Number(a).CompareTo(Number(b)));
            return Array.ConvertAll(files, File.ReadAllText);
        }

        private static int Number(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            // Reads the number after the last hyphen, so a route name may itself contain hyphens.
            return int.Parse(name.Substring(name.LastIndexOf('-') + 1));
        }

        public static string Md5Hex(byte[] bytes)
        {
            // Gives uppercase hex without separators; for example, the bytes 0xAB 0x01 become
            // "AB01".
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
        }

        public static string Layout(long stamp, string contents = "[]", string background = "")
        {
            // contents and background are inserted without escaping, so contents must already be
            // valid JSON and background must contain no quotes.
            return "{\"width\":1920,\"height\":1080,\"BGcolor\":\"\",\"BackgroundImage\":\"" + background + "\",\"PlayerTimeStamp\":" + stamp
                + ",\"ContentListRegions\":[{\"width\":100,\"height\":100,\"top\":0,\"left\":0,\"contents\":" + contents + "}]"
                + ",\"TextRegions\":[],\"DateRegions\":[],\"TimeRegions\":[],\"DataGridRegions\":[],\"DataListRegions\":[]}";
        }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                // An IOException is ignored so that a file that is still open does not fail the
                // test; the folder is then left behind.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

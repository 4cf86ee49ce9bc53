// Stand-in for the player's server, which commands the players and is not part of this source.
// It listens on 127.0.0.1 at the port it is given and answers the routes that the player's
// services call from a data folder:
//   NewDataAvalable.json    the PlayerTimeStamp and Force of NewDataAvalable
//   Schedule.json           the schedule (a JSON list of LayoutSchedule)
//   ScheduleContent.json    the required-file list (a JSON list of RequiredFile)
//   content/<path>          content files (File, Type 1), layouts/<id>.xlf layouts (File, Type 2)
//   datasets/<id>.json      datasets (their VersionStamp answers DatasetVersionStamp)
//   feeds/<id>.json         RSS feeds
// Every body posted to Stat, Info or actionrequest is kept as received/<route>-<n>.json.
// Sign-in takes the one player account it was started with; other calls need its token.
// Key confirmation always answers "not active".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Teldetia.ServerStub
{
    public class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly string _userName;
        private readonly string _password;
        private readonly string _token = Guid.NewGuid().ToString("N");
        private int _received;

        public StubServer(int port, string dataFolder, string userName, string password)
        {
            _dataFolder = dataFolder;
            _userName = userName;
            _password = password;
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        /// <summary>
        /// The bearer token that sign-in hands out.
        /// </summary>
        public string Token
        {
            get { return _token; }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: Teldetia.ServerStub <port> <data folder> <user name> <password>");
                Environment.Exit(2);
            }
            using (StubServer server = new StubServer(int.Parse(args[0]), args[1], args[2], args[3]))
            {
                server.Start();
                Console.WriteLine("Server stand-in on http://127.0.0.1:{0}/, data in {1}", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(o => Handle(context));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                Answer(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string route = string.Join("/", parts.Take(Math.Min(parts.Length, 4))).ToLowerInvariant();
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();

            if (route == "api/accounts/loginplayer" && request.HttpMethod == "POST")
            {
                JObject login = JObject.Parse(body);
                if ((string)login["Email"] == _userName && (string)login["Password"] == _password)
                    Send(response, 200, JsonConvert.SerializeObject(new { access_token = _token }));
                else
                    Send(response, 400, JsonConvert.SerializeObject(new { Message = "The user name or password is incorrect." }));
                return;
            }
            if (route == "api/player/connect/keyconfirmation")
            {
                Send(response, 200, JsonConvert.SerializeObject(new { LicenseKey = (string)null, PlayerKey = (string)null, IsActive = false }));
                return;
            }
            if (request.Headers["Authorization"] != "Bearer " + _token)
            {
                response.StatusCode = 401;
                return;
            }

            switch (route)
            {
                case "api/player/connect/newdataavalable":
                    SendFile(response, Path.Combine(_dataFolder, "NewDataAvalable.json"));
                    break;
                case "api/player/connect/schedule":
                    SendFile(response, Path.Combine(_dataFolder, "Schedule.json"));
                    break;
                case "api/player/connect/schedulecontent":
                    SendFile(response, Path.Combine(_dataFolder, "ScheduleContent.json"));
                    break;
                case "api/player/connect/file":
                    string folder = request.QueryString["Type"] == "2" ? "layouts" : "content";
                    SendFile(response, Path.Combine(_dataFolder, folder, request.QueryString["path"] ?? ""));
                    break;
                case "api/player/connect/dataset":
                    SendFile(response, Path.Combine(_dataFolder, "datasets", parts.Last() + ".json"));
                    break;
                case "api/player/connect/datasetversionstamp":
                    string dataset = Path.Combine(_dataFolder, "datasets", parts.Last() + ".json");
                    if (File.Exists(dataset))
                        Send(response, 200, (string)JObject.Parse(File.ReadAllText(dataset))["VersionStamp"]);
                    else
                        response.StatusCode = 404;
                    break;
                case "api/player/connect/rssfeed":
                    SendFile(response, Path.Combine(_dataFolder, "feeds", parts.Last() + ".json"));
                    break;
                case "api/player/connect/stat":
                case "api/player/connect/info":
                case "api/v1.0/screencommunication/actionrequest":
                    Keep(parts[3], body);
                    Send(response, 200, "true");
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        private void Keep(string name, string body)
        {
            string folder = Path.Combine(_dataFolder, "received");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, string.Format("{0}-{1}.json", name, Interlocked.Increment(ref _received))), body);
        }

        private static void SendFile(HttpListenerResponse response, string path)
        {
            string full = Path.GetFullPath(path);
            if (!File.Exists(full))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(full);
            response.StatusCode = 200;
            response.ContentType = full.EndsWith(".json") ? "application/json" : "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void Send(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}

/*
 * Downloads the required-file list for a hardware key and authorization code. It deserializes the
 * JSON into RequiredFile entries on RequiredFileManager.TempRequiredFiles and then has the manager
 * write them. The outcome is reported through onFileDownload together with
 * RequiredFileVersionStamp, which the caller sets beforehand. A static lock keeps downloads from
 * every instance from overlapping.
 */
using Newtonsoft.Json;
using Teldetia.Client.LogManger;
using Teldetia.Client.Managers;
using Teldetia.Client.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Teldetia.Client.Agents
{
    public class ReqiredFileAgent
    {
        /// <summary>
        /// Receives the version stamp and whether a non-blank list was fetched and processed
        /// without an exception.
        /// </summary>
        public delegate void OnFileDownload(string timestamp, bool isDownloaded);
        public event OnFileDownload onFileDownload;

        public RequiredFileManager _requiredFileManager { get; set; }
        public string RequiredFileVersionStamp { get; set; }
        private static object _locker=new object();
        private ILogger logger = new Logger(typeof(ReqiredFileAgent));
        /// <summary>
        /// Fixed at construction, so every download from this instance sends the same token.
        /// </summary>
        private string _token = "";

        public ReqiredFileAgent(RequiredFileManager requiredFileManager, string token)
        {
            _requiredFileManager = requiredFileManager;
            _token = token;
        }
        public  void GetAllRequiredFile(string hardwareKey, string authCode)
        {
            logger.LogInfoMessage("RequiredFileAgent - Run--Thread Started");

                RequiredFileService service = new RequiredFileService();
                string content;
            bool isDownloaded;
            lock (_locker)
            {
                try
                {
                    // Blocks until the call completes. An exception here, during deserialization
                    // or while writing goes to the catch and is reported as not downloaded.
                    content = service.GetRequiredFile(hardwareKey, authCode, _token).Result;

                    // On blank or whitespace content, TempRequiredFiles is left unchanged and
                    // false is reported.
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        isDownloaded = true;
                        using (JsonReader jsonReader = new JsonTextReader(new StringReader(content)))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            _requiredFileManager.TempRequiredFiles = serializer.Deserialize<List<RequiredFile>>(jsonReader);

                            _requiredFileManager.WriteRequiredFiles();
                        }
                    }
                    else
                        isDownloaded = false;
                    content = "";
                }
                catch (Exception ex)
                {
                    isDownloaded = false;
                }
                // Raised inside the lock, so handlers finish before another download can begin.
                onFileDownload(RequiredFileVersionStamp, isDownloaded);
            }
        }

        public void ReportToChangeTrackerManager()
        {

        }

        public void SaveFile()
        {

        }
    }
}

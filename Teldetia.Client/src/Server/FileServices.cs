/*
 * Downloads one content file from the client server's player endpoint to a local path, with a
 * semaphore that the caller assigns through FileDownloadLimit capping how many downloads run at
 * once. GetFile takes a semaphore slot, builds the request URL and picks a transport by type: for
 * 1 it starts an asynchronous WebClient download that finishes in client_DownloadFileCompleted,
 * and for 2 it copies the response synchronously. The success, no-content and exception paths all
 * raise OnComplete, release the slot and then set OnComplete to null, so a subscriber hears about
 * one download per subscription.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace Teldetia.Client.Server
{
    public class FileServices
    {

        /// <summary>
        /// Receivers get the content id, the type and the server-side path they passed to GetFile,
        /// plus the instance that did the work.
        /// </summary>
        public delegate void OnCompleteDelegate(int fileId, int type, string path, FileServices fileservice);
        public event OnCompleteDelegate OnComplete;

        /// <summary>
        /// Shared between GetFile and the completion handler, which sets it back to null.
        /// </summary>
        WebClient client;
        /// <summary>
        /// Null until the FileDownloadLimit setter runs, and GetFile waits on it before doing
        /// anything else, so the setter must be called first.
        /// </summary>
        Semaphore _fileDownloadLimit;
        private static object _locker = new object();

        public Semaphore FileDownloadLimit
        {
            set { _fileDownloadLimit = value; }
        }

        /// <summary>
        /// The hardware key, auth key, type and server path go into the query string, libraryPath
        /// is the local file to write, and token is sent as a bearer header; the method contains no
        /// await, so it runs on the caller's thread.
        /// </summary>
        public async void GetFile(string hardwareKey, string authKey, int ContentID,int type, string path, string libraryPath, string token)
        {
            var deamonUri = Properties.Settings.Default.ClientServer;
            string deamonTargetServiceUriString = string.Format("{0}/api/Player/Connect", deamonUri);
            // Blocks the calling thread until another download releases a slot.
            _fileDownloadLimit.WaitOne();
            // Placeholder {3} is the base URL and {4} the auth key; only path is escaped, so a
            // path of "a b.pdf" is sent as "a%20b.pdf".
            string relUrl = string.Format(@"{3}/File?HardwareKey={0}&AuthKey={4}&Type={1}&path={2}", hardwareKey, type, Uri.EscapeDataString(path), deamonTargetServiceUriString,authKey);
            try
            {
                if (type == 1)
                {
                    using (client = new WebClient())
                    {
                        string FullLibraryPath = string.Format("{0}", libraryPath);
                        // The lambda captures ContentID, type and path so that the handler can
                        // pass them on to OnComplete.
                        client.DownloadFileCompleted += (s, e) => client_DownloadFileCompleted(s, e, ContentID, type, path);
                        client.Headers.Add("Authorization", "Bearer " + token);
                        // Returns at once; the release of the slot and the OnComplete call happen
                        // in the completion handler.
                        client.DownloadFileAsync(new Uri(relUrl), FullLibraryPath);
                    }
                }
                else if (type == 2)
                {

                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(relUrl);
                    httpWebRequest.Method = "GET";
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                    // Timeout is in milliseconds, so this allows 10 seconds.
                    httpWebRequest.Timeout = 10000;
                    // A non-success HTTP status makes GetResponse throw a WebException, which
                    // lands in the catch block below.
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (HttpWebResponse response = httpWebResponse)
                    {
                        string responseStatus = response.StatusCode.ToString();
                        // A 204 No Content reply writes no file but is still reported as complete.
                        if (responseStatus != "NoContent")
                        {
                            using (Stream responseStream = httpWebResponse.GetResponseStream())
                            {
                                string FullLibraryPath = string.Format("{0}", libraryPath);
                                // FileMode.Create replaces any existing file at that path.
                                using (FileStream fs = new FileStream(FullLibraryPath, FileMode.Create))
                                {
                                    byte[] buffer = new byte[8192];
                                    // Copies in chunks of 8192 bytes until Read returns 0 at the
                                    // end of the stream.
                                    while (true)
                                    {
                                        int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                                        if (bytesRead <= 0)
                                        {
                                            break;
                                        }
                                        fs.Write(buffer, 0, bytesRead);
                                    }
                                }
                                //This is required otherwise gets pdf error
                                responseStream.Flush();
                                responseStream.Dispose();
                            }
                            OnComplete.Invoke(ContentID, type, path, this);
                            _fileDownloadLimit.Release();
                            OnComplete = null;
                        }
                        else
                        {
                            OnComplete.Invoke(ContentID, type, path, this);
                            _fileDownloadLimit.Release();
                            OnComplete = null;
                        }

                    }
                    httpWebRequest = null;

                }
            }
            catch (Exception ex)
            {
                // Failures raise the same event with the same arguments as successes, so a
                // subscriber cannot tell them apart.
                OnComplete.Invoke(ContentID, type, path, this);
                _fileDownloadLimit.Release();
                OnComplete = null;
            }
        }

        /// <summary>
        /// Runs when the WebClient download from a type 1 request ends; e is not read, so errors
        /// and cancellations are reported in the same way as success.
        /// </summary>
        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e, int ContentID, int type, string path)
        {
            OnComplete.Invoke(ContentID, type, path, this);
            _fileDownloadLimit.Release();
            OnComplete = null;
            client.DownloadFileCompleted -= (s, e2) => client_DownloadFileCompleted(s, e2, ContentID, type, path);  
            client = null;
        }
    }
}

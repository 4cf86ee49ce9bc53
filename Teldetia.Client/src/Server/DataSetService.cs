/*
 * Fetches data-set content, RSS feed content and data-set version stamps from the player server,
 * each with a bearer token, hardware key and authorization code in the URL. Each call creates its
 * own HttpClient with a 10-second timeout and blocks on the async calls through Result. The two
 * download methods write the response body to a file and report success as a bool. The version
 * call returns the body text. Every exception is caught, so callers see only false or "0" and
 * never an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Teldetia.Client.Server
{
    public class DataSetService
    {


        /// <summary>
        /// Returns true only when the request succeeded and the body was written. A non-success
        /// status returns false before any file is touched, and a thrown exception (timeout,
        /// network or file error) also ends in false.
        /// </summary>
        public bool GetDataset(int dataSetID, string path, string libraryPath, string token, string hardwareKey, string authCode)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                string baseAddress = Properties.Settings.Default.ClientServer;
                httpClient.Timeout = new TimeSpan(0, 0, 10);
                httpClient.BaseAddress = new Uri(baseAddress);

                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                string content = "";
                try
                {
                    using (HttpResponseMessage response = httpClient.GetAsync("/api/Player/Connect/Dataset/" + hardwareKey + "/" + authCode + "/" + dataSetID).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            content = response.Content.ReadAsStringAsync().Result;
                        }
                        else
                            return false;

                        // The placeholders are swapped relative to the argument order, so the file
                        // name is path, then a backslash, then libraryPath. For example, path
                        // "C:\Lib" and libraryPath "12.xml" give "C:\Lib\12.xml".
                        var fileName = string.Format("{1}\\{0}", libraryPath, path);
                        // StreamWriter overwrites an existing file, so each successful download
                        // replaces the previous copy.
                        using (System.IO.StreamWriter file = new System.IO.StreamWriter(fileName))
                        {
                            file.Write(content);
                        }
                    }
                    return true;
                }

                catch
                {

                }
            }
            return false;

        }

        /// <summary>
        /// This works the same way as GetDataset but calls the RssFeed endpoint, with the same
        /// argument order when building the file name.
        /// </summary>
        public bool GetRssFeed(int dataSetID, string path, string libraryPath, string token, string hardwareKey, string authCode)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                string baseAddress = Properties.Settings.Default.ClientServer;
                httpClient.Timeout = new TimeSpan(0, 0, 10);
                httpClient.BaseAddress = new Uri(baseAddress);

                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                string content = "";
                try
                {
                    using (HttpResponseMessage response = httpClient.GetAsync("/api/Player/Connect/RssFeed/" + hardwareKey + "/" + authCode + "/" + dataSetID).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            content = response.Content.ReadAsStringAsync().Result;
                        }
                        else
                            return false;

                        var fileName = string.Format("{1}\\{0}", libraryPath, path);
                        using (System.IO.StreamWriter file = new System.IO.StreamWriter(fileName))
                        {
                            file.Write(content);
                        }
                    }
                    return true;
                }

                catch
                {

                }
            }
            return false;

        }

        /// <summary>
        /// Returns the raw response body as the version. It returns "0" when the status is not
        /// successful or anything throws, so callers cannot tell a failure from an actual version
        /// of "0".
        /// </summary>
        public string DataSetVersion(string dataSetID, string token, string hardwareKey, string authCode)
        {
            string baseAddress = Properties.Settings.Default.ClientServer;
            using (HttpClient httpClient = new HttpClient())
            {

                httpClient.BaseAddress = new Uri(baseAddress);
                httpClient.Timeout = new TimeSpan(0, 0, 10);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                string version = "0";
                try
                {
                    using (HttpResponseMessage response = httpClient.GetAsync("/api/Player/Connect/DatasetVersionStamp/" + hardwareKey + "/" + authCode + "/" + dataSetID).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            version = response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
                catch
                {

                }
                return version;
            }
        }

    }
}

/*
 * Registers a player and uploads its system information to the configured client server, first
 * checking the licence key against a separate licensing host. Each public call fetches a fresh
 * bearer token from TokenService using the given credentials, creates its own HttpClient, and
 * blocks on .Result for every request. DataResult is the shape of the licensing host's reply.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Teldetia.Client.Server
{
    public class PlayerSystemInfoService
    {
        /// <summary>
        /// The token is requested before the licence check, so a login call goes out even when the
        /// key turns out to be invalid.
        /// </summary>
        public RegistrationStatus RegisterPlayer(string hardwareKey, string authCode, string userName, string password)
        {
            RegistrationStatus status = new RegistrationStatus();
            // GetToken returns an empty string when the login is refused, and the header below
            // then carries only "Bearer ".
            string CODE = new TokenService().GetToken(userName, password);
            if (!CheckLicenseKeyValid(authCode))
            {
                status.IsRegistred = false;
                status.Status = "Registration Failed//";
                return status;
            }

            using (var client = new HttpClient())
            {

                var url = Properties.Settings.Default.ClientServer;
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CODE);
                // The placeholders are reversed, so the route is
                // /License/{authCode}/{hardwareKey}; with a hardware key of "H1" and an auth code
                // of "A9" it becomes "/api/Player/Connect/License/A9/H1".
                using (HttpResponseMessage response = client.GetAsync(string.Format("/api/Player/Connect/License/{1}/{0}", hardwareKey, authCode)).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        status.IsRegistred = true;
                        status.Status = "Registration Succeeded";
                        
                    }
                    else
                    {
                        status.IsRegistred = false;
                        // The error body is read as a RestError and its Message is appended to the
                        // status text.
                        var error = response.Content.ReadAsAsync<RestError>();
                        status.Status = "Registration Failed: " + error.Result.Message;
                    }
                }

                return status;
            }
        }

        /// <summary>
        /// Posts pInfo as JSON to "/api/Player/Connect/Info/{hardwareKey}/{authCode}/" and returns
        /// true only for a success status code.
        /// </summary>
        public bool SavePlayerSystemInfo(string hardwareKey, string authCode, string username, string password, PlayerInfo pInfo)
        {
            var CODE = new TokenService().GetToken(username,password);
            using (var client = new HttpClient())
            {

                var url = Properties.Settings.Default.ClientServer;
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + CODE);
                bool ok = false;
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Format("/api/Player/Connect/Info/{0}/{1}/", hardwareKey,authCode), pInfo).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        ok = true;
                    }
                    else
                        ok = false;
                }
                return ok;
            }
        }

        /// <summary>
        /// Asks the fixed licensing host, which gets no authorization header; the result is true
        /// only when the reply has a success status and its data field is true.
        /// </summary>
        public bool CheckLicenseKeyValid(string licenseKey)
        {

            using (var client = new HttpClient())
            {

                var url = "https://connect.licensing.example";
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                using (HttpResponseMessage response = client.GetAsync(string.Format("/api/Player/LicenseValidator/CheckLicenseKeyValid/{0}", licenseKey)).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var result = response.Content.ReadAsAsync<DataResult>().Result;
                        if (result.data == true)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// The property name data matches the JSON field that ReadAsAsync fills in.
    /// </summary>
    public class DataResult
    {
        private bool _data;
        public bool data
        {
            get { return _data; }
            set { _data = value; }
        }

    }


}

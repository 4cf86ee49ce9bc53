/*
 * Uploads a batch of Stat records for a player to the client server as JSON and reports whether
 * the server accepted them.
 */
using Teldetia.Client.LogManger;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Teldetia.Client.Server
{
    public class StatusService
    {


        /// <summary>
        /// Note that the token comes before the keys here, unlike the other services.
        /// </summary>
        public bool RecordStatus(List<Stat> stats, string token, string hardwareyKey, string authCode)
        {


            using (var client = new HttpClient())
            {

                var url = Properties.Settings.Default.ClientServer;
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

                bool ok = false;
                // Posts to "/api/Player/Connect/Stat/{hardwareKey}/{authCode}/", with the whole
                // list serialized as the body.
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Format("/api/Player/Connect/Stat/{0}/{1}/", hardwareyKey, authCode), stats).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        ok = true;
                    }
                    else
                        ok = false;
                }
                // True only for a success status code; a transport failure throws instead of
                // returning false.
                return ok;
            }
        }
    }
}

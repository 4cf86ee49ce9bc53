/*
 * Fetches the player's schedule from the client server as a raw string, awaiting both the request
 * and the body read. It returns an empty string for a non-success status.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Teldetia.Client.Server
{
    public class ScheduleService
    {


        public async Task<string> GetSchedule(string hardwarekey, string authCode, string token)
        {
            using (var client = new HttpClient())
            {
                var url = Properties.Settings.Default.ClientServer;

                // 30 seconds; when this runs out, HttpClient cancels the request and the exception
                // reaches the caller.
                client.Timeout = new TimeSpan(0, 0, 30);
                client.BaseAddress = new Uri(url);
                // The Accept list is cleared and nothing is added back, so no Accept header is
                // sent.
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

                string responseString = "";
                using (var response = await client.GetAsync(string.Format("/api/Player/Connect/Schedule/{0}/{1}", hardwarekey, authCode)))
                {
                    if (response.IsSuccessStatusCode)
                        responseString = await response.Content.ReadAsStringAsync();
                }
                return responseString;
            }
        }


    }
}

/*
 * Fetches the player's schedule content listing from the client server as a raw response string,
 * using the given bearer token. A non-success reply yields an empty string rather than an
 * exception, so callers cannot tell an empty listing from a refused request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Teldetia.Client.Server
{
    public class RequiredFileService
    {
        public async Task<string> GetRequiredFile(string hardwareKey, string authKey, string token)
        {
            string responseString = "";
            using (var client = new HttpClient())
            {
                var url = Properties.Settings.Default.ClientServer;
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);


                // The request blocks on .Result while the body read below is awaited; the route is
                // "/ScheduleContent/{hardwareKey}/{authKey}".
                using (HttpResponseMessage response = client.GetAsync(string.Format("/api/Player/Connect/ScheduleContent/{0}/{1}", hardwareKey, authKey)).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        responseString = await response.Content.ReadAsStringAsync();
                    }
                   
                }
                return responseString;
           }
        }
    }    
}

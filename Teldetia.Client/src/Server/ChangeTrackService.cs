/*
 * Asks the player server whether new data exists for a hardware key and authorization code and
 * returns the server's timestamp with the bearer token used. A token is fetched first if none is
 * given. On a 401 response a fresh token is fetched and returned, so the caller can keep passing
 * the returned token into the next call. The connection outcome is written into the shared
 * ClientInfo object, and HTTP failures still return a result with a zero timestamp.
 */
using Teldetia.Client.LogManger;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Teldetia.Client.Server
{
    public class ChangeTrackService
    {
        private ClientInfo clientInfo;
        /// <summary>
        /// _clientInfo must be assigned before calling IsNewDataAvailable, because the 2xx, 401 and
        /// 400 branches write its Status.
        /// </summary>
        public ClientInfo _clientInfo
        {
            get { return clientInfo; }
            set { clientInfo = value; }
        }

        public async Task<ChangeTrackServiceResult> IsNewDataAvailable(string hardwareKey, string authCode, string token, string username, string password)
        {
            if (string.IsNullOrEmpty(token))
            {
                TokenService tokenSrv = new TokenService();
                token = tokenSrv.GetToken(username, password);
            }
            string baseAddress = Properties.Settings.Default.ClientServer;
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAddress);
                httpClient.Timeout = new TimeSpan(0, 0, 10);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                PlayerTimeStampDTO timeStamp = new PlayerTimeStampDTO();

                // Any other status code leaves timeStamp at its defaults (0 and false) and leaves
                // the status unchanged.
                using (HttpResponseMessage response = await httpClient.GetAsync("/api/Player/Connect/NewDataAvalable/" + hardwareKey + "/" + authCode))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        timeStamp = await response.Content.ReadAsAsync<PlayerTimeStampDTO>();
                        _clientInfo.Status = "Connected";
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        timeStamp = new PlayerTimeStampDTO();
                        timeStamp.PlayerTimeStamp = 0;
                        timeStamp.Force = false;

                        _clientInfo.Status = "Authrization Failed";
                        TokenService tokenSrv = new TokenService();
                        // The new token is not used for a retry here; it only reaches the caller
                        // through the returned result.
                        token = tokenSrv.GetToken(username, password);

                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        timeStamp = new PlayerTimeStampDTO();
                        timeStamp.PlayerTimeStamp = 0;
                        timeStamp.Force = false;

                        // The error body is read by blocking on Result inside this async method.
                        Task<RestError> message = response.Content.ReadAsAsync<RestError>();
                        _clientInfo.Status = "Connection Failed: " + message.Result.Message;
                        logger.LogError("unable to connect to server due to:" + message.Result.Message);
                    }
                }


                // Result is the timestamp as a decimal string, so every failure path yields "0".
                return new ChangeTrackServiceResult() { Result = timeStamp.PlayerTimeStamp.ToString(), Token = token, Force = timeStamp.Force };

            }


        }
        private ILogger logger = new Logger(typeof(ChangeTrackService));
    }

    /// <summary>
    /// The JSON shape of the NewDataAvalable response.
    /// </summary>
    public class PlayerTimeStampDTO
    {
        public long PlayerTimeStamp { get; set; }
        public bool Force { get; set; }
    }
}

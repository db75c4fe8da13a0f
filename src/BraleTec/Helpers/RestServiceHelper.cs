/*
 * Sends requests through one shared HttpClient to paths built by plain concatenation of
 * WebServiceUri and "api/", so WebServiceUri needs its trailing slash.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace BraleTec.Helpers
{
    /// <summary>
    /// JSON calls to the expenses service at WebServiceUri + "api/".
    /// </summary>
    public static class RestServiceHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        public static async Task<T> PostAsync<T>(string name, string json)
        {
            using var response = await Client.PostAsync(Parameters.Instance.WebServiceUri + "api/" + name,
                new StringContent(json, Encoding.UTF8, "application/json"));
            // A status that is not a success throws HttpRequestException; the body is read and
            // deserialised only on success.
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        public static async Task<bool> PingServer()
        {
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                // Gives up after 10 seconds. A timeout, a network error, or any status other than
                // 200 yields false.
                using var response = await Client.GetAsync(Parameters.Instance.WebServiceUri + "api/Ping", cts.Token);
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

/*
 * Sends log text to the server's SaveToLog over a new client built from the web service address in
 * Parameters. The three public methods differ only in the text they pass. That text is built
 * inside the try, so a failure while building it is caught as well.
 */
using System.ServiceModel;
using ServiceReference1;

namespace BraleTec.Services
{
    /// <summary>
    /// Sends log texts to the server's SaveToLog; a failure is only written to the protocol.
    /// </summary>
    public class WebLogService
    {
        public static WebLogService Instance { get; } = new WebLogService();

        public Task SendErrorToServer(Exception ex, string method, string cls) => Send(() => $"{cls} {method} failed: {ex}");

        public Task SendLogToServer() => Send(() => App.UserSettings.GetProtocol());

        public Task SendLogToServer(string method, string msg) => Send(() => $"{method}: {msg}");

        private static async Task Send(Func<string> text)
        {
            try
            {
                var uri = Parameters.Instance.WebServiceUri;
                // An address starting with "https" gets transport security and any other address
                // uses plain HTTP. MaxReceivedMessageSize is raised so that a large reply is not
                // refused by the size limit.
                var binding = new BasicHttpBinding(uri.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
                {
                    MaxReceivedMessageSize = int.MaxValue
                };
                var client = new ServiceClient(binding, new EndpointAddress(uri + "Service.svc"));
                await client.SaveToLogAsync(SessionObject.Instance.WSLogin, text());
            }
            catch (Exception e)
            {
                // The logging call is also guarded, so no exception ever leaves Send.
                try { App.Log($"SaveToLog failed: {e.Message}"); } catch { }
            }
        }
    }
}

/*
 * Reports internet only when the device check passes and a server ping, awaited synchronously,
 * succeeds.
 */
using BraleTec.Helpers;

namespace BraleTec.Services
{
    public class ConnectivityService : IConnectivityService
    {
        public bool HasInternet() =>
            App.ConnectivityChecker.CheckInternetConnection() && Task.Run(RestServiceHelper.PingServer).GetAwaiter().GetResult();
    }
}

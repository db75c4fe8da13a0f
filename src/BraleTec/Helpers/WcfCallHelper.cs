/*
 * Wraps asynchronous WCF calls so that failed calls are logged and handed to caller-supplied
 * callbacks instead of propagating. Every SafeCallWcfService overload first runs
 * TestInternetConnection, then awaits the service delegate, and on failure writes a protocol entry
 * tagged with the method name before calling the handler. The overloads differ only in how
 * handlers are split and whether a final action runs. TestInternetConnection updates flags on the
 * shared Parameters instance, so each wrapped call also refreshes the app's online state.
 */
using Microsoft.Maui.Devices.Sensors;
using BraleTec.Services;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using BraleTec;
using BraleTec.Helpers;
using Microsoft.Maui.ApplicationModel;

namespace BraleTec.Helpers
{
    static class WcfCallHelper
    {
        public static async Task SafeCallWcfService(string methodName, Func<Task> serviceCall, Action<FaultException> fault, Action<CommunicationException> comm, Action<Exception> exception)
        {
            try
            {
                // Inside the try, so a failing connectivity check is logged and handled like a
                // failed call, and the service call is then skipped.
                await TestInternetConnection();
                await serviceCall();
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its catch must come
                // before the communication branch to reach its own handler.
                App.UserSettings.WriteProtocol($"{methodName} failed (FaultException). Action: {ex}");
                fault(ex);
            }
            catch (CommunicationException ex)
            {
                // Refreshes the offline flags after a transport failure; it sits outside the try,
                // so an exception thrown here leaves the method.
                await TestInternetConnection();
                App.UserSettings.WriteProtocol($"{methodName} failed (CommunicationException). Message: {ex}");
                comm(ex);
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol($"{methodName} failed (Exception). Message: {ex}");
                exception(ex);
            }
        }

        public static async Task SafeCallWcfService(string methodName, Func<Task> serviceCall, Action<Exception> sendError)
        {
            try
            {
                await TestInternetConnection();
                await serviceCall();
            }
            catch (FaultException ex)
            {
                App.UserSettings.WriteProtocol($"{methodName} failed (FaultException). {ex}");
                sendError(ex);
            }
            catch (CommunicationException ex)
            {
                await TestInternetConnection();
                App.UserSettings.WriteProtocol($"{methodName} failed (CommunicationException). Message: {ex}");
                sendError(ex);
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol($"{methodName} failed (Exception). Message: {ex}");
                sendError(ex);
            }
        }

        public static async Task SafeCallWcfService(string methodName, Func<Task> serviceCall, Action<Exception> sendError, Action final)
        {
            try
            {
                await TestInternetConnection();
                await serviceCall();
            }
            catch (FaultException ex)
            {
                App.UserSettings.WriteProtocol($"{methodName} failed (FaultException): {ex}");
                sendError(ex);
            }
            catch (CommunicationException ex)
            {
                await TestInternetConnection();
                App.UserSettings.WriteProtocol($"{methodName} failed (CommunicationException): {ex}");
                sendError(ex);
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol($"{methodName} failed (Exception): {ex}");
                sendError(ex);
            }
            finally
            {
                // Runs after success or after any handler, so callers can undo their setup
                // whatever the outcome.
                final();
            }
        }

        public static async Task TestInternetConnection()
        {
            // Zuerst prüfen, ob das Gerät überhaupt mit einem Netzwerk verbunden ist.
            var phoneHasInternet = App.ConnectivityChecker.CheckInternetConnection();
            // Stays true when the phone has no network because the ping is skipped; Offline is
            // still true then. Example: network up but ping false gives Offline = !(true && false)
            // = true.
            var serverContactable = true;

            if (phoneHasInternet)
            {
                // Nur wenn das Gerät verbunden ist, prüfen wir, ob der Server erreichbar ist.
                serverContactable = await RestServiceHelper.PingServer();
            }

            // In der modernen .NET MAUI-Plattform solltest du den UI-Thread mit MainThread.BeginInvokeOnMainThread verwenden.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Off the main thread this is queued, so the flags may still be stale when the
                // method returns.
                var parameters = Parameters.Instance;
                parameters.Offline = !(phoneHasInternet && serverContactable);

                if (parameters.Offline)
                {
                    parameters.GPSDebug = "OffLine!";
                    parameters.InternetWorking = false;
                }
                else
                {
                    parameters.GPSDebug = "Online";
                    parameters.InternetWorking = true;
                }
            });
        }
    }
}

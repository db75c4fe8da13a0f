/*
 * Sends an absence to the web service as a save or a delete request and turns the numeric result
 * into shared flags. SaveAbsence and DeleteAbsence both call setAbsenceAsync with the session
 * login and app version. They differ only in the delete flag, and only SaveAbsence sets a loading
 * text. Each sets IsWSSending first, then hands the response to Client_setAbsencesCompleted. That
 * handler clears the flag on the main thread and sets AbsenceUpdated only when the result code is
 * zero.
 */
using BraleTec;
using BraleTec.Helpers;
using BraleTec.Resources;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace BraleTec
{
    internal class AbsencesEditController : ConnectionController
    {
        /// <summary>
        /// Shared singletons captured once in the constructor; IsWSSending, IsLoading and
        /// AbsenceUpdated on Params are the state other code reads.
        /// </summary>
        private Parameters Params;
        private SessionObject Session;

        public AbsencesEditController()
            : base(ErrorHandler, MessageHandler)
        {
            Params = Parameters.Instance;
            Session = SessionObject.Instance;
        }

        /// <summary>
        /// Mirrors Params.AbsenceUpdated and is true only after a response with result code zero.
        /// </summary>
        private bool SetAbsencesResult;
        /// <summary>
        /// Set in the finally block after each handled response, including when handling throws.
        /// </summary>
        private bool SetAbsencesResponded;

        public async Task SaveAbsence(ServiceReference1.Absence absence)
        {
            // Raised before the call; cleared either in the completion handler or in the exception
            // callback.
            Params.IsWSSending = true;
            Parameters.Instance.IsLoading = AppResource.Field_Saving;

            await WcfCallHelper.SafeCallWcfService(
                System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                async () =>
                {
                    // Passing false for the delete flag makes this a save; DeleteAbsence sends the
                    // same request type with true.
                    var setAbsenceResponse = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).setAbsenceAsync(new ServiceReference1.setAbsenceRequest(
                        Session.WSLogin,
                        absence,
                        false,
                        App.UserSettings.GetVersion()));
                    // Den abgegebenen Call beenden
                    Client_setAbsencesCompleted(setAbsenceResponse);

                    Parameters.Instance.IsLoading = string.Empty;
                },
                exception =>
                {
                    // The loading text and the sending flag are cleared before rethrowing so they
                    // do not stay set after a failed call.
                    Params.IsWSSending = false;
                    Parameters.Instance.IsLoading = string.Empty;
                    throw new Exception(exception.Message, (exception.InnerException));
                });
        }

        public async Task DeleteAbsence(ServiceReference1.Absence absence)
        {
            // No loading text is set here, although it is cleared after the call.
            Params.IsWSSending = true;

            await WcfCallHelper.SafeCallWcfService(
                System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                async () =>
                {
                    var setAbsenceResponse = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).setAbsenceAsync(new ServiceReference1.setAbsenceRequest(
                        Session.WSLogin,
                        absence,
                        true,
                        App.UserSettings.GetVersion()));

                    // Den abgegebenen Call beenden
                    Client_setAbsencesCompleted(setAbsenceResponse);

                    Parameters.Instance.IsLoading = string.Empty;
                },
                exception =>
                {
                    Params.IsWSSending = false;
                    Parameters.Instance.IsLoading = string.Empty;
                    throw new Exception(exception.Message, (exception.InnerException));
                });
        }

        private void Client_setAbsencesCompleted(ServiceReference1.setAbsenceResponse e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Params.IsWSSending = false;

                // Both flags are reset first so a success from an earlier call cannot survive a
                // failed one.
                SetAbsencesResult = false;
                Params.AbsenceUpdated = false;

                try
                {
                    App.UserSettings.WriteProtocol("setAbsence Attempt executed");
                    // Zero means success; any other code, for example 3, is logged with caption
                    // and message and passed to ErrorCodeError with the message type.
                    if (e.setAbsenceResult == 0)
                    {
                        SetAbsencesResult = true;
                        Params.AbsenceUpdated = true;
                    }
                    else if (e.setAbsenceResult != 0)
                    {
                        App.UserSettings.WriteProtocol(
                            $"setAbsence failed. MessageCaption: {e._oMessageCaption}{Environment.NewLine}" +
                            $"Message: {e._oMessage}, " +
                            $"ResultCode: {e.setAbsenceResult.ToString()}");

                        ErrorCodeError(e.setAbsenceResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                    }
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol(
                        $"setAbsence failed. Exception: {ex.Message}" +
                        $"{System.Environment.NewLine}InnerException: {ex.InnerException?.ToString()}");

                    // Exceptions raised while handling the response are reported here instead of
                    // escaping the main-thread callback.
                    ErrorHandler.SendError(ex);
                }
                finally
                {
                    SetAbsencesResponded = true;
                }
            });

        }
    }
}

/*
 * Drives the PZE page: it starts and ends work activities with the web service's Come and Go
 * calls, and it handles the BDE start/end, remark and version-check responses. A start or stop
 * first picks a path by the current role (QR scan, mission selection or unplanned) and builds an
 * ActivityV2. It then adds a GPS fix and either queues the activity in OfflineService or sends it,
 * uploading any queued actions first. Each service response goes to a *Completed handler that runs
 * on the main thread, maps the result code to a UI reaction, and clears the queued action named by
 * Params.CurrentActionId. A timer-driven TrackUser check compares the device position with the
 * mission's stored coordinates and ends the activity by itself when the worker has moved too far
 * away. All state is shared through the Parameters, MissionObject, SessionObject and PendingJobs
 * singletons, so the page and the services read the same flags this class writes.
 */
using Acr.UserDialogs;
using AutoMapper;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using SQLite;
using BraleTec.Control;
using BraleTec.Model;
using BraleTec.Services;
using ServiceReference1;
using BraleTec;
using BraleTec.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BraleTec.Resources;

namespace BraleTec
{
    public class PZEPageController : ConnectionController
    {


        /// <summary>
        /// Scanner used by both QR paths; it receives ErrorHandler so scan failures are reported
        /// the same way as service errors.
        /// </summary>
        private readonly QRCodeController QRController;
        /// <summary>
        /// Shared app-wide flags (loading text, Active, Offline, CurrentActionId and more); the
        /// page binds to these, so every change here is visible in the UI.
        /// </summary>
        private readonly Parameters Params;
        /// <summary>
        /// Shared mission data: start/end codes, target coordinates and GPS tolerance that
        /// TrackUser and the stop paths read back.
        /// </summary>
        private readonly MissionObject Mission;
        private readonly SessionObject Session;
        private readonly PendingJobs Pending;
        private readonly PZEPage StPage;
        /// <summary>
        /// Handshake flag for getAdressGPSPositionToleranceSync: it sets the flag to false before
        /// the call, and the completion handler's finally block sets it to true, which ends that
        /// method's polling loop.
        /// </summary>
        private bool GPSPositionToleranceResponded;
        /// <summary>
        /// Used by Client_RemarkCompleted to upload the pictures collected for a remark once the
        /// server has given an event info id.
        /// </summary>
        private readonly PendingJobsController PendingController;

        /// <summary>
        /// Chooses the BDE or PZE role when a remark's pictures are sent and which additional info
        /// is cleared after a remark succeeds; it defaults to the PZE side.
        /// </summary>
        public bool BDE = false;

        /// <summary>
        /// Takes the page so it can enable, disable and show its activity button and mission
        /// selection directly; the error and message handlers are passed on to the base connection
        /// controller.
        /// </summary>
        public PZEPageController(PZEPage _StPage) : base(ErrorHandler, MessageHandler)
        {
            StPage = _StPage;
            Params = Parameters.Instance;
            Mission = MissionObject.Instance;
            Session = SessionObject.Instance;
            Pending = PendingJobs.Instance;
            QRController = new QRCodeController(ErrorHandler);
            PendingController = new PendingJobsController();

            // Subscribe to connectivity events
            App.ConnectivityChecker.StartListeningForConnectionChanges(OnConnectivityChanged);
        }
        #region Service Methods

        /// <summary>
        /// Processes a CheckVersion response on the main thread. ReNeeded opens the re-confirmation
        /// prompt; other failure codes are logged with caption, message and code and shown through
        /// ErrorCodeError.
        /// </summary>
        private void Client_CheckVersionCompleted(CheckVersionResponse e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    App.UserSettings.WriteProtocol("CheckVersion Attempt executed");
                    if (e.CheckVersionResult == ActionControllerResult.Success)
                    {
                        ErrorHandler.SendError(new Exception(AppResource.Error_Internal));
                    }
                    else if (e.CheckVersionResult != ActionControllerResult.Success)
                    {
                        App.UserSettings.WriteProtocol("CheckVersion failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.CheckVersionResult.ToString());
                        if (e.CheckVersionResult == ActionControllerResult.ReNeeded)
                        {
                            this.ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else
                        {
                            ErrorCodeError(e.CheckVersionResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol("CheckVersion failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                    // A WebException wrapped as the inner exception is treated as lost
                    // connectivity: the shared InternetWorking flag is cleared and the generic
                    // internet error is shown instead of the raw exception.
                    if (ex.InnerException is System.Net.WebException)
                    {
                        Params.InternetWorking = false;
                        ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
                    }
                    else
                    {
                        ErrorHandler.SendError(ex);
                        Params.IsLoading = string.Empty;
                    }
                }
            });
        }

        /// <summary>
        /// Asks the service to check the app version against the login. The loading text is set and
        /// cleared only when no offline upload is running, so the offline upload keeps control of
        /// the loading indicator.
        /// </summary>
        public async Task CheckVersion()
        {
            try
            {
                if (!Params.IsSendingOffline)
                {
                    Params.IsLoading = AppResource.Text_ConnectingToServer;
                }
                // The awaited response is handed straight to the completion handler, which posts
                // its work to the main thread; this method therefore returns before that handling
                // has run.
                Client_CheckVersionCompleted(await GetServiceClient().CheckVersionAsync(new CheckVersionRequest(
                    Session.WSLogin,
                    App.UserSettings.GetVersion()
                )));
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("CheckVersionAsync failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                ErrorHandler.SendError(ex);
                // Clears the loading text even during an offline upload, unlike the finally block
                // below, which clears it only outside one.
                Params.IsLoading = string.Empty;
            }
            finally
            {
                if (!Params.IsSendingOffline)
                {
                    Params.IsLoading = string.Empty;
                }
            }
        }

        /// <summary>
        /// Stores the server's GPS tolerance for the current address in Mission, where TrackUser
        /// and the start and stop position checks read it. It also mirrors each step into
        /// Params.GPSDebug for diagnostics.
        /// </summary>
        private void Client_getAdressGPSPositionToleranceCompleted(getAdressGPSPositionToleranceResponse e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Params.GPSDebug = "getAdressGPSPosition Attempt executed";
                    App.UserSettings.WriteProtocol("getAdressGPSPosition Attempt executed");
                    if (e.getAdressGPSPositionToleranceResult == ActionControllerResult.Success)
                    {
                        Mission.GPSPositionTolerance = e.GPSPositionTolerance;
                        Params.GPSDebug = "getAdressGPSPosition GPSPositionTolerance = " + e.GPSPositionTolerance.ToString();
                    }
                    else if (e.getAdressGPSPositionToleranceResult != ActionControllerResult.Success)
                    {
                        App.UserSettings.WriteProtocol("getAdressGPSPosition failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.getAdressGPSPositionToleranceResult.ToString());
                        Params.GPSDebug = "Message: " + e._oMessage + ", ResultCode: " + e.getAdressGPSPositionToleranceResult.ToString();
                        if (e.getAdressGPSPositionToleranceResult == ActionControllerResult.ReNeeded)
                        {
                            this.ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else if (e.getAdressGPSPositionToleranceResult == ActionControllerResult.SessionExpired)
                        {
                            // An expired session marks the user as logged out and asks for a new
                            // login before the error is shown.
                            Params.LoggedIn = false;
                            Params.NeedReLogin = true;
                            ErrorCodeError(e.getAdressGPSPositionToleranceResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                        else
                        {
                            ErrorCodeError(e.getAdressGPSPositionToleranceResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol("getAdressGPSPositionTolerance failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                    if (ex.InnerException is System.Net.WebException)
                    {
                        Params.InternetWorking = false;
                        ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
                    }
                    else
                    {
                        Params.GPSDebug = "Exception: " + ex.Message;
                        ErrorHandler.SendError(ex);
                    }
                }
                finally
                {
                    // Runs on every outcome, including exceptions, so the polling loop in
                    // getAdressGPSPositionToleranceSync always ends once this handler has run on
                    // the main thread.
                    GPSPositionToleranceResponded = true;
                }
            });
        }

        /// <summary>
        /// Asks the user for a re-confirmation text and sends it with the Reconfimation call. It is
        /// async void and is started from several response handlers without being awaited, so
        /// failures must be handled inside it; Client_ReconfimationCompleted can call it again when
        /// the server answers ReNeeded, which repeats the prompt.
        /// </summary>
        public async void ReConfirm(string message, string title)
        {
            // The prompt is cancellable, yet OpenPrompt keeps reopening it until non-empty text is
            // entered, so the text sent is empty only when the dialog throws.
            PromptConfig pConf = new()
            {
                InputType = InputType.Default,
                IsCancellable = true,
                Message = message,
                OkText = "OK",
                Title = title
            };
            // The loading text is set only after the prompt closes, so the indicator does not
            // cover the dialog.
            var ReMessage = await OpenPrompt(pConf);
            if (!Params.IsSendingOffline)
            {
                Params.IsLoading = AppResource.Text_ConnectingToServer;
            }
            await WcfCallHelper.SafeCallWcfService(
              System.Reflection.MethodBase.GetCurrentMethod()?.Name,
              async () =>
              {
                  Client_ReconfimationCompleted(await GetServiceClient().ReconfimationAsync(new ReconfimationRequest(
                      Session.WSLogin,
                      ReMessage,
                      App.UserSettings.GetVersion()
                  )));
              },
              // The error is reported and not thrown again: nothing awaits this method.
              ErrorHandler.SendError
            );
        }

        /// <summary>
        /// Handles the re-confirmation response on the main thread. It clears loading (outside
        /// offline uploads) and marks the internet as working, because a response arrived at all.
        /// </summary>
        private void Client_ReconfimationCompleted(ReconfimationResponse e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        App.UserSettings.WriteProtocol("Reconfirmation Attempt executed");
                        if (!Params.IsSendingOffline)
                        {
                            Params.IsLoading = string.Empty;
                        }
                        Params.InternetWorking = true;
                        if (e.ReconfimationResult != ActionControllerResult.Success)
                        {
                            App.UserSettings.WriteProtocol(
                                $@"Reconfirmation failed. MessageCaption: {e._oMessageCaption}{Environment.NewLine}Message: {e._oMessage}, ResultCode: {e.ReconfimationResult.ToString()}");
                            // ReNeeded loops back into ReConfirm, so the user is prompted again
                            // with the server's new message and caption.
                            if (e.ReconfimationResult == ActionControllerResult.ReNeeded)
                            {
                                this.ReConfirm(e._oMessage, e._oMessageCaption);
                            }
                            else
                            {
                                ErrorCodeError(e.ReconfimationResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            }
                        }
                        else
                        {
                            MessageHandler.SendMessage(AppResource.Error_Internal);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.UserSettings.WriteProtocol(
                            $@"Reconfirmation failed. Exception: {ex.Message}{Environment.NewLine}InnerException: {ex.InnerException}");

                        // ActionNotSupportedException means the service did not recognise the
                        // operation; the handler reacts by running the version check.
                        if (ex.InnerException is System.ServiceModel.ActionNotSupportedException)
                        {
                            await this.CheckVersion();
                        }
                        else if (ex.InnerException is System.Net.WebException)
                        {
                            Params.InternetWorking = false;
                            ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
                        }
                        else
                        {
                            ErrorHandler.SendError(ex);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Finishes a remark upload on the main thread. On success the pictures stored offline for
        /// Params.OfflineRemarkID are sent as extra pictures for the returned event info id, and
        /// the remark's queued action is deleted.
        /// </summary>
        public void Client_RemarkCompleted(RemarkResponse e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    App.UserSettings.WriteProtocol("Remark completed");
                    Params.IsWSSending = false;

                    if (e.RemarkResult == ActionControllerResult.Success)
                    {

                        List<string> savedPictures = new();
                        // The offline picture rows are read before the queued remark action is
                        // deleted and are keyed by the remark id, not by the action id.
                        var offlinePictures = Control.OfflineDataController.QuerySendEventInfoPictureOfflineData(Params.OfflineRemarkID);
                        Control.OfflineDataController.DeleteRemarkWsActions(Params.CurrentActionId);

                        foreach (var offlinePicture in offlinePictures)
                        {
                            savedPictures.Add(offlinePicture._eventInfoPicture);
                        }

                        // The BDE flag picks the role state the pictures are filed under; the same
                        // flag decides which additional info is cleared afterwards.
                        if (BDE == true)
                        {
                            await PendingController.SendAdditionalPictures(e._oEventInfoID, savedPictures, PendingJob.RoleState.BDE);
                        }
                        else
                        {
                            await PendingController.SendAdditionalPictures(e._oEventInfoID, savedPictures, PendingJob.RoleState.PZE);
                        }
                        Mission.ClearAdditionalInfo(BDE);
                        // The return still runs the finally block, so CurrentActionId is reset on
                        // success, on failure and after exceptions alike.
                        return;
                    }
                    else if (e.RemarkResult != ActionControllerResult.Success)
                    {
                        App.UserSettings.WriteProtocol(
                            $@"Remark failed. MessageCaption: {e._oMessageCaption}{Environment.NewLine}Message: {e._oMessage}, ResultCode: {e.RemarkResult.ToString()}");
                        ErrorCodeError(e.RemarkResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol(
                        $@"Remark failed. Exception: {ex.Message}{Environment.NewLine}InnerException: {ex.InnerException}");
                    ErrorHandler.SendError(ex);
                    Params.IsLoading = string.Empty;
                }
                finally
                {
                    // Resetting to 0 releases the action id, so a later handler does not delete
                    // this remark's queued action by mistake.
                    Params.CurrentActionId = 0;
                }
            });
        }

        /// <summary>
        /// Starts the periodic position check only when GPS is enabled and the interval (in
        /// minutes, as logged) is positive; with zero or a negative value nothing starts and no
        /// wake handling is requested.
        /// </summary>
        public void StartTracking(int interval)
        {
            if (!Params.GPSActive)
                return;
            if (interval > 0)
            {
                App.DeviceSystem?.WakeStart();
                App.UserSettings.WriteProtocol($"Start tracking timer with Interval: {interval} Minutes");
                Params.GPSDebug = $"*** START-TRACKING: Start tracking timer with Interval: {interval} Minutes";
                Params.GPSDebug = "*** Params.IsTracking = " + (Params.IsTracking ? "true" : "false");

                // TrackUser is registered as the tick callback; each tick runs one distance check
                // against the mission's coordinates.
                App.GPSServiceLocator.StartGpsTracking(interval, TrackUser);
            }
        }

        /// <summary>
        /// Runs one tracking tick. IsTracking works as a re-entrancy guard, so a tick that arrives
        /// while the previous one still waits for a position is skipped; a tick is skipped as well
        /// when no activity is active.
        /// </summary>
        private async Task TrackUser()
        {
            if (Params.IsTracking || !Params.Active)
            {
                return;
            }

            try
            {
                Params.IsTracking = true;
                Params.GPSDebug = "Track user";

                var currentPosition = await App.GPSLocator.GetCurrentPosition();

                Params.GPSDebug = $"Accuracy: {currentPosition.Location.Accuracy}, Mission.GPSPositionTolerance {Mission.GPSPositionTolerance}";

                // A fix whose accuracy is not better than the mission tolerance is ignored; a null
                // accuracy also fails this comparison and falls to the out-of-accuracy branch.
                if (currentPosition.Location.Accuracy < Mission.GPSPositionTolerance)
                {
                    // CalculateDistance returns kilometres, so it is scaled to metres to match the
                    // accuracy and tolerance: for example 0.25 km becomes 250 m.
                    double DistLast = currentPosition.Location.CalculateDistance(Mission.GPSLatitude, Mission.GPSLongitude, DistanceUnits.Kilometers) * 1000;
                    Params.GPSDebug = $"Distance {DistLast} -------------------";
                    // Because this branch already requires accuracy below tolerance, Math.Max
                    // always returns the tolerance here. Example: accuracy 30, tolerance 100,
                    // distance 250 gives 250 > 100, so the activity ends automatically.
                    if (DistLast > Math.Max(currentPosition.Location.Accuracy.Value, Mission.GPSPositionTolerance))
                    {
                        // The timer is stopped before the stop is posted, so later ticks cannot
                        // trigger a second automatic end while the first one is still running.
                        StopTracking();
                        Params.TrackingDebug = "AutoENDE";
                        App.UserSettings.WriteProtocol("Tracking Timer: Distance too large, attempt to stop");
                        Params.GPSDebug = $"EvaluateTracking Tracking Timer: Distance too large ({DistLast}), attempt to stop (Auto Ende)";

                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            // Tells ScanQrCodeAndStop to reuse the start code as the end code, so
                            // the automatic end needs no QR scan.
                            Params.UseStartCodeForEndCode = true;
                            await StopActivityAsync();
                            // Only the QR code stop uses up the flag, so it is cleared for the
                            // other roles here; a later stop then scans again.
                            Params.UseStartCodeForEndCode = false;
                            await PageDialogService.ShowMessage(AppResource.Error_Tracking);
                        });
                    }
                }
                else
                {
                    Params.GPSDebug = $"EvaluateTracking: OUT of ACCURACY! Acc. = {currentPosition.Location.Accuracy} Tol.: {Mission.GPSPositionTolerance}";
                }
            }
            catch (Exception ex)
            {
                Params.GPSDebug = "TrackUser failed " + ex.Message;
                App.UserSettings.WriteProtocol("TrackUser failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
            }
            finally
            {
                // Always releases the re-entrancy guard, even after a failed position request, so
                // the next tick can run.
                Params.IsTracking = false;
            }
        }

        /// <summary>
        /// Stops the periodic GPS check and releases the wake handling that StartTracking
        /// requested. It also clears IsTracking, which is the flag the Go request reports.
        /// </summary>
        public void StopTracking()
        {

            App.GPSServiceLocator.StopGpsTracking();

            App.UserSettings.WriteProtocol("Attempt to stop tracking");
            Params.GPSDebug = "*** STOP-TRACKING";
            Params.IsTracking = false;
            App.DeviceSystem?.WakeStop();
        }

        /// <summary>
        /// Entry point for the start button. The button is disabled while the method runs, and the
        /// start path is chosen by role: planned BDE roles use a QR scan or the mission selection,
        /// all other roles start unplanned.
        /// </summary>
        public async Task StartActivityAsync()
        {
            Params.GPSDebug = $"START -> ENDE";
            Params.IsLoading = AppResource.Text_ConnectingToServer;
            StPage.btnActivity.IsEnabled = false;

            await WcfCallHelper.TestInternetConnection();

            // A planned BDE role with neither QR code nor mission selection enabled starts
            // nothing; the method only clears the loading text and re-enables the button.
            if (Params.CurrentRole.RoleType == RoleTypeEnum.BdeGeplant)
            {
                if (Params.CurrentRole.UseQrCode)
                {
                    await ScanQrCodeAndStart();
                }
                else if (Params.CurrentRole.UseMissionSelection)
                {
                    await PickSelectedMissionAndStart();
                }
            }
            else
            {
                await StartNonPlannedActivity();
            }

            // On the QR path the start request runs in a main-thread callback that is not awaited
            // here, so these lines can run before the activity has actually been sent.
            Params.IsLoading = string.Empty;
            StPage.btnActivity.IsEnabled = true;
        }

        /// <summary>
        /// Opens the scanner and starts the activity with the scanned text as the client number.
        /// The loading text is cleared first so it does not cover the scanner.
        /// </summary>
        private async Task ScanQrCodeAndStart()
        {
            Params.IsLoading = string.Empty;
            await QRController.Scan((string data) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Empty scan data closes the scanner page and starts nothing; the code stays
                    // unchanged.
                    if (string.IsNullOrEmpty(data))
                    {
                        await StPage.Navigation.PopModalAsync();
                        return;
                    }

                    await StPage.Navigation.PopModalAsync();
                    // The scanned value is kept as the start code because the automatic end reuses
                    // it and the GPS tolerance lookup is keyed by it.
                    Mission.StartCode = data;


                    ActivityV2 activity = new ActivityV2
                    {
                        ActivityDateTime = null,
                        ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                        ZoneID = App.DeviceSystem?.GetTimeZoneID(),

                        Clientnumber = Mission.StartCode,
                        GPSLatitude = 0,
                        GPSLongitude = 0,
                        LocationAccuracy = 0,
                        MissionID = 0,
                        RoleType = Params.CurrentRole.RoleType
                    };

                    await InternalStartActivity(activity);

                    Params.GPSDebug = $"START -> ENDE Finshed";
                });
            }, () =>
            {
                // This second callback to Scan shows the activity button again.
                StPage.btnActivity.IsVisible = true;
            }, StPage);
        }

        /// <summary>
        /// Starts the next mission picked by MissionController. Its id and address become the
        /// activity's mission id and client number, and the address also becomes the start code.
        /// </summary>
        private async Task PickSelectedMissionAndStart()
        {

            ActivityV2 activity = new ActivityV2
            {
                ActivityDateTime = null,
                ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                ZoneID = App.DeviceSystem?.GetTimeZoneID(),

                GPSLatitude = 0,
                GPSLongitude = 0,
                LocationAccuracy = 0,
                MissionID = 0,
                RoleType = Params.CurrentRole.RoleType
            };

            activity.MissionID = MissionController.Instance.NextMissionId;
            // An id of 0 means there is no next mission: the activity is marked inactive and no
            // request is made.
            if (activity.MissionID == 0)
            {
                Params.IsLoading = string.Empty;
                Params.Active = false;
                return;
            }

            activity.Clientnumber = MissionController.Instance.NextMissionAddress;
            Mission.StartCode = activity.Clientnumber;

            // The mission is marked current before the request is sent, so the stop path can read
            // its id and address later.
            MissionController.Instance.SetCurrentMission(activity.MissionID, activity.Clientnumber);
            await InternalStartActivity(activity);

        }

        /// <summary>
        /// Unplanned start: the client number is whatever start code Mission already holds, with no
        /// scan and no mission id.
        /// </summary>
        private async Task StartNonPlannedActivity()
        {

            ActivityV2 activity = new ActivityV2
            {
                ActivityDateTime = null,
                ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                ZoneID = App.DeviceSystem?.GetTimeZoneID(),

                Clientnumber = Mission.StartCode,
                GPSLatitude = 0,
                GPSLongitude = 0,
                LocationAccuracy = 0,
                MissionID = 0,
                RoleType = Params.CurrentRole.RoleType
            };

            await InternalStartActivity(activity);

        }

        /// <summary>
        /// Shared start sequence for all roles. It fills in the position, then either queues the
        /// activity offline or sends the Come request, and restores the button and mission
        /// selection whenever it ends early.
        /// </summary>
        private async Task InternalStartActivity(ActivityV2 activity)
        {
            try
            {
                // Location permission is requested only when GPS is active, but a position is
                // requested in every case below.
                if (Params.GPSActive)
                {
                    if (!await PermissionsService.LocationGranted())
                    {
                        await PermissionsService.RequestLocationPermission();
                    }
                }

                GPSResult result = await GetCurrentPosition(Mission.GPSPositionTolerance);

                App.Log($"Location: Code {result.Result} LAT {result.LAT}, LONG {result.LONG}, Acc. {result.Accuracy}");
                // With location off or permission refused, the start is abandoned and the button
                // and mission selection are shown again, so the user can retry.
                if (result.Result == GPSResult.ResultCode.LocationDisabled || result.Result == GPSResult.ResultCode.LocationWhenInUseNotGranted)
                {
                    Params.IsLoading = string.Empty;
                    StPage.btnActivity.IsVisible = true;
                    StPage.SetMissionSelectionVisibility();
                    return;
                }

                // Out-of-tolerance fixes are still sent with their real coordinates and accuracy;
                // a null accuracy is stored as 0.
                if (result.Result == GPSResult.ResultCode.Success
                    || result.Result == GPSResult.ResultCode.AccuracyOutOfTolerance)
                {
                    activity.GPSLatitude = (float)result.LAT;
                    activity.GPSLongitude = (float)result.LONG;
                    activity.LocationAccuracy = result.Accuracy == null ? 0 : (float)result.Accuracy;
                }
                else
                {
                    // For any other result the mission's stored coordinates are sent with accuracy
                    // -1, which separates them from a real fix, and the case is logged to the
                    // server.
                    activity.GPSLatitude = Mission.GPSLatitude;
                    activity.GPSLongitude = Mission.GPSLongitude;
                    activity.LocationAccuracy = -1;

                    await WebLogService.Instance.SendLogToServer(nameof(InternalStartActivity), $"GPS Result (but user was allowed to continue): {result.Result}");
                }

                // Offline start: the activity is queued, both ids are marked as offline, and the
                // activity becomes active at once without a server answer.
                if (Params.Offline)
                {
                    Params.IsOpenBDE = true;
                    OfflineService.SaveStartAction(activity);
                    Params.IsPZEIDOffline = true;
                    Params.IsBDEIDOffline = true;
                    // No queued action is awaiting a response, so the id is reset to 0.
                    Params.CurrentActionId = 0;
                    Params.IsLoading = string.Empty;
                    Params.Active = true;
                    StPage.btnActivity.IsVisible = true;
                }
                else
                {
                    App.UserSettings.WriteProtocol("Attempt to start with tracking");
                    Params.IsWSSending = true;

                    await WcfCallHelper.SafeCallWcfService(
                                nameof(InternalStartActivity),
                                async () =>
                                {
                                    // Queued offline actions are uploaded before this Come, so the
                                    // server receives them ahead of the new start.
                                    if (!Params.Offline && OfflineService.HasOfflineActions())
                                    {
                                        await OfflineService.UploadAllActionsAsync(this);
                                    }

                                    StartCompleted(await GetServiceClient().ComeAsync(new ComeRequest(
                                               Session.WSLogin,
                                               activity,
                                               Params.CurrentRoleId,
                                               App.UserSettings.GetVersion()
                                          )));
                                    // Only planned BDE roles with GPS active fetch the address
                                    // tolerance; this call waits until the response has been
                                    // handled, so the tolerance is set before tracking relies on
                                    // it.
                                    if (Params.GPSActive && Params.CurrentRole.RoleType == RoleTypeEnum.BdeGeplant)
                                    {
                                        Params.IsLoading = AppResource.Text_ConnectingToServer;
                                        await getAdressGPSPositionToleranceSync(Session.WSLogin, Mission.StartCode, App.UserSettings.GetVersion());
                                        Params.IsLoading = string.Empty;
                                    }
                                },
                                _ =>
                                {
                                    // Error callback of the service call: it only restores the UI;
                                    // the activity state is left as it was.
                                    Params.IsLoading = string.Empty;
                                    StPage.btnActivity.IsVisible = true;
                                    StPage.SetMissionSelectionVisibility();
                                }
                            );
                }
            }
            catch (Exception e)
            {
                // Any exception that reaches this point releases the current mission, so a failed
                // start does not leave a mission selected.
                MissionController.Instance.StopMission();
                Params.IsLoading = string.Empty;
                StPage.btnActivity.IsVisible = true;
                StPage.SetMissionSelectionVisibility();
                App.UserSettings.WriteProtocol($"Come failed(1). Exception: {e.Message}{Environment.NewLine}InnerException: {e.InnerException}");
                await WebLogService.Instance.SendErrorToServer(e, nameof(InternalStartActivity), "");
            }

        }

        /// <summary>
        /// Processes the Come response on the main thread. An accepted response counts as started
        /// even with a non-success code; that code is still reported, through the re-confirmation
        /// prompt for ReNeeded or through ErrorCodeError otherwise.
        /// </summary>
        public void StartCompleted(ComeResponse e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    App.UserSettings.WriteProtocol("Come Attempt executed");

                    if (!Params.IsSendingOffline)
                    {
                        Params.IsLoading = string.Empty;
                    }
                    Params.IsWSSending = false;
                    Params.IsOpenBDE = false;
                    if (e.ComeResult == ActionControllerResult.Success
                        || e._oAccepted == true)
                    {
                        App.UserSettings.WriteProtocol(
                            $@"Come Completed. MessageCaption: {e._oMessageCaption}{Environment.NewLine}Message: {e._oMessage}, ResultCode: {e.ComeResult}, Accepted: {e._oAccepted}");
                        // Deletes the queued Come action for the current action id; the same
                        // delete runs again after both branches, so the action is removed whatever
                        // the result.
                        Control.OfflineDataController.DeleteComeWsActions(Params.CurrentActionId);
                        if (e.ComeResult != ActionControllerResult.Success)
                        {
                            if (e.ComeResult == ActionControllerResult.ReNeeded)
                            {
                                this.ReConfirm(e._oMessage, e._oMessageCaption);
                            }
                            else
                            {
                                ErrorCodeError(e.ComeResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            }
                        }

                        // Records the PZE id as the last one sent and zeroes the BDE counterpart,
                        // so only the kind sent most recently is non-zero.
                        Params.LastSendedPZEID = e._oPZEID;
                        Params.LastSendedBDEID = 0;

                        Params.PZEID = e._oPZEID;
                        Params.IsPZEIDOffline = false;

                        // Customer info updates the target coordinates, tolerance and alarm delay
                        // that TrackUser and the alarm use; without it these keep their earlier
                        // values.
                        if (e._oCustomerInfo != null)
                        {
                            Mission.GenAdress = e._oCustomerInfo.GenAdress;
                            // GoTime is shown as hours and minutes only, for example 07:05.
                            if (e._oCustomerInfo.GoTime != null) Mission.GoTime = e._oCustomerInfo.GoTime.Value.ToString("HH:mm");
                            Mission.GPSLatitude = e._oCustomerInfo.GPSLatitude;
                            Mission.GPSLongitude = e._oCustomerInfo.GPSLongitude;
                            Mission.GPSPositionTolerance = e._oCustomerInfo.GPSPositionTolerance;
                            Mission.MinutesUntilAlarm = e._oCustomerInfo.MinutesUntilAlarm;

                            // The alarm is started only for a positive delay; Android uses the
                            // synchronous call, every other platform awaits the asynchronous one.
                            if (Mission.MinutesUntilAlarm > 0)
                            {
                                Params.GPSDebug = $"Start Timer. MinutesUntilAlarm = {Mission.MinutesUntilAlarm}";
                                if (OperatingSystem.IsAndroid())
                                {
                                    App.DeviceSystem?.StartAlarm(Mission.MinutesUntilAlarm, AppResource.Text_MinutesUntilAlarmMessage);
                                }
                                else
                                {
                                    await App.DeviceSystem?.StartAlarmAsync(Mission.MinutesUntilAlarm, AppResource.Text_MinutesUntilAlarmMessage);
                                }
                            }
                        }

                        Params.Active = true;

                        if (!Params.IsSendingOffline)
                        {
                            // IsOpenBDE is set only outside an offline upload; it was cleared at
                            // the top of this handler.
                            Params.IsOpenBDE = true;
                        }

                        // Mission-selection roles load the mission that is now current and its
                        // HTML description for the page.
                        if (Params.CurrentRole.UseMissionSelection)
                        {
                            var missionInfo = await MissionsService.GetCurrentMission(GetServiceClient());
                            MissionController.Instance.SetCurrentMission(missionInfo);

                            Mission.NextMission = await MissionsService.GetCurrentMissionHtml(GetServiceClient(), missionInfo.ID);
                        }
                    }
                    else if (e.ComeResult != ActionControllerResult.Success)
                    {
                        App.UserSettings.WriteProtocol(
                            $@"Come failed. MessageCaption: {e._oMessageCaption}{Environment.NewLine}Message: {e._oMessage}, ResultCode: {e.ComeResult}");
                        // A rejected start leaves the activity inactive before the code-specific
                        // reaction runs.
                        Params.Active = false;
                        if (e.ComeResult == ActionControllerResult.ReNeeded)
                        {
                            this.ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else if (e.ComeResult == ActionControllerResult.SessionExpired)
                        {
                            Params.LoggedIn = false;
                            Params.NeedReLogin = true;
                            ErrorCodeError(e.ComeResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                        else
                        {
                            ErrorCodeError(e.ComeResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }
                    Control.OfflineDataController.DeleteComeWsActions(Params.CurrentActionId);
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol(
                        $@"Come failed. Exception: {ex.Message}{Environment.NewLine}InnerException: {ex.InnerException}");

                    await WebLogService.Instance.SendErrorToServer(ex, nameof(StartCompleted), "");

                    // ActionNotSupportedException leads to a version check; network-type
                    // exceptions (web, endpoint not found, timeout) switch the app to offline mode
                    // instead of showing an error.
                    if (ex.InnerException is System.ServiceModel.ActionNotSupportedException)
                    {
                        await this.CheckVersion();
                    }
                    else if (ex.InnerException is System.Net.WebException
                        || ex.InnerException is System.ServiceModel.EndpointNotFoundException
                        || ex.InnerException is System.TimeoutException)
                    {
                        Params.InternetWorking = false;
                        // After this, the next start or stop is queued through OfflineService
                        // instead of being sent.
                        Params.Offline = true;

                        if (!Params.IsSendingOffline)
                        {
                            Params.IsOpenBDE = true;
                        }
                    }
                    else
                    {
                        ErrorHandler.SendError(ex);
                    }
                    Params.IsLoading = string.Empty;
                    Params.Active = false;
                }
                finally
                {
                    // Always releases the action id and the loading text, whatever the result.
                    Params.CurrentActionId = 0;
                    Params.IsLoading = string.Empty;
                }
            });
        }

        /// <summary>
        /// Entry point for ending an activity. Unlike the start, the path is chosen only by the
        /// role's QR and mission-selection settings, without checking the role type.
        /// </summary>
        public async Task StopActivityAsync()
        {
            Params.GPSDebug = $"ENDE -> START";

            if (Params.CurrentRole.UseQrCode)
            {
                await ScanQrCodeAndStop();
            }
            else if (Params.CurrentRole.UseMissionSelection)
            {
                await PickSelectedMissionAndStop();
            }
            else
            {
                await StopUnplannedActivity();

                Params.GPSDebug = "ENDE -> START Finished";
            }
        }

        /// <summary>
        /// Ends the activity with an end code from a QR scan, or from the start code when an
        /// automatic end has requested it.
        /// </summary>
        private async Task ScanQrCodeAndStop()
        {
            Params.IsLoading = string.Empty;
            if (Params.UseStartCodeForEndCode)
            {
                Params.GPSDebug = $"AutoEnd - Params.UseStartCodeForEndCode is true";
                // The flag is cleared before use, so only this one stop skips the scan; the next
                // manual stop scans again.
                Params.UseStartCodeForEndCode = false;
                Mission.EndCode = Mission.StartCode;

                // GPS fields are placeholders here; InternalStopActivity replaces them with a
                // position or the mission coordinates.
                ActivityV2 activity = new ActivityV2
                {
                    ActivityDateTime = null,
                    ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                    ZoneID = App.DeviceSystem?.GetTimeZoneID(),

                    Clientnumber = Mission.EndCode,
                    GPSLatitude = 0, // will be overwritten in InternalStopActivity
                    GPSLongitude = 0, // will be overwritten in InternalStopActivity
                    LocationAccuracy = 0, // will be overwritten in InternalStopActivity
                    MissionID = 0,
                    RoleType = Params.CurrentRole.RoleType
                };

                await InternalStopActivity(activity);

                Params.GPSDebug = $"START -> ENDE Finshed - Params.UseStartCodeForEndCode is true";
                return;
            }

            await QRController.Scan((string data) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Empty scan data closes the scanner page without ending the activity.
                    if (string.IsNullOrEmpty(data))
                    {
                        await StPage.Navigation.PopModalAsync();
                        return;
                    }

                    await StPage.Navigation.PopModalAsync();
                    // The end code is stored before the activity is built because
                    // InternalStopActivity only sends when Mission.EndCode is not empty or the
                    // scanner is disabled.
                    Mission.EndCode = data;

                    ActivityV2 activity = new ActivityV2
                    {
                        ActivityDateTime = null,
                        ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                        ZoneID = App.DeviceSystem?.GetTimeZoneID(),

                        Clientnumber = Mission.EndCode,
                        GPSLatitude = 0, // will be overwritten in InternalStopActivity
                        GPSLongitude = 0, // will be overwritten in InternalStopActivity
                        LocationAccuracy = 0, // will be overwritten in InternalStopActivity
                        MissionID = 0,
                        RoleType = Params.CurrentRole.RoleType
                    };

                    await InternalStopActivity(activity);

                    Params.GPSDebug = $"START -> ENDE Finshed";
                });
            }, () =>
            {
                StPage.btnActivity.IsVisible = true;
            }, StPage);
        }

        /// <summary>
        /// Ends the current mission for mission-selection roles. Online, the server's current
        /// mission is loaded first; offline, MissionController's cached current mission is used.
        /// </summary>
        private async Task PickSelectedMissionAndStop()
        {
            var act = new ActivityV2
            {
                ActivityDateTime = null,
                ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                ZoneID = App.DeviceSystem?.GetTimeZoneID(),

                Clientnumber = Mission.EndCode,
                GPSLatitude = 0, // will be overwritten in InternalStopActivity
                GPSLongitude = 0, // will be overwritten in InternalStopActivity
                LocationAccuracy = 0, // will be overwritten in InternalStopActivity
                MissionID = 0,
                RoleType = Params.CurrentRole.RoleType
            };

            // 1. get mission information
            if (!Params.Offline)
            {
                MissionInfo mi = await MissionsService.GetCurrentMission(GetServiceClient());
                MissionController.Instance.SetCurrentMission(mi);
            }

            act.MissionID = MissionController.Instance.CurrentMissionId;
            // These values replace the client number and mission id set above, and the address
            // also becomes the end code that InternalStopActivity checks.
            act.Clientnumber = MissionController.Instance.CurrentMissionAddress;

            Mission.EndCode = MissionController.Instance.CurrentMissionAddress;

            await InternalStopActivity(act);
        }

        /// <summary>
        /// Unplanned end: the client number is the end code Mission already holds, with no mission
        /// id.
        /// </summary>
        private async Task StopUnplannedActivity()
        {

            ActivityV2 act = new ActivityV2
            {
                ActivityDateTime = null,
                ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                ZoneID = App.DeviceSystem?.GetTimeZoneID(),

                Clientnumber = Mission.EndCode,
                GPSLatitude = 0, // will be overwritten in InternalStopActivity
                GPSLongitude = 0, // will be overwritten in InternalStopActivity
                LocationAccuracy = 0, // will be overwritten in InternalStopActivity
                MissionID = 0,
                RoleType = Params.CurrentRole.RoleType
            };

            await InternalStopActivity(act);

        }

        /// <summary>
        /// Shared stop sequence: it fills in the position and then either queues the Go action or
        /// sends it. It only runs when an end code exists or the scanner is disabled; otherwise it
        /// just clears the loading text and shows the button.
        /// </summary>
        private async Task InternalStopActivity(ActivityV2 act)
        {
            try
            {
                if (Params.GPSActive)
                {
                    if (!await PermissionsService.LocationGranted())
                    {
                        await PermissionsService.RequestLocationPermission();
                    }
                }

                if (!Params.Offline)
                {
                    Params.IsLoading = AppResource.Text_ConnectingToServer;
                }

                // Example: with the scanner enabled and an empty end code, nothing is sent and the
                // activity stays active.
                if (!string.IsNullOrEmpty(Mission.EndCode) || !Params.ScannerEnabled)
                {
                    GPSResult result = await GetCurrentPosition(Mission.GPSPositionTolerance);

                    App.Log($"Location: Code {result.Result} LAT {result.LAT}, LONG {result.LONG}, Acc. {result.Accuracy}");
                    // With location off or permission refused, the stop is abandoned and the UI
                    // restored, leaving the activity running.
                    if (result.Result == GPSResult.ResultCode.LocationDisabled || result.Result == GPSResult.ResultCode.LocationWhenInUseNotGranted)
                    {
                        Params.IsLoading = string.Empty;
                        StPage.btnActivity.IsVisible = true;
                        StPage.SetMissionSelectionVisibility();
                        return;
                    }

                    if (result.Result == GPSResult.ResultCode.Success
                        || result.Result == GPSResult.ResultCode.AccuracyOutOfTolerance)
                    {
                        act.GPSLatitude = (float)result.LAT;
                        act.GPSLongitude = (float)result.LONG;
                        act.LocationAccuracy = result.Accuracy == null ? 0 : (float)result.Accuracy;
                    }
                    else
                    {
                        act.GPSLatitude = Mission.GPSLatitude;
                        act.GPSLongitude = Mission.GPSLongitude;
                        // Accuracy -1 marks coordinates taken from the mission instead of a real
                        // fix, as in the start sequence.
                        act.LocationAccuracy = -1;
                        await WebLogService.Instance.SendLogToServer(nameof(InternalStartActivity), $"GPS Result (but user was allowed to continue): {result.Result}");
                    }


                    // The Go request is always sent with an empty remark.
                    string eventInfoRemark = string.Empty;

                    App.UserSettings.WriteProtocol("Attempt to go");

                    // Offline end: the stop is queued, tracking stops and the activity becomes
                    // inactive at once.
                    if (Params.Offline)
                    {
                        OfflineService.SaveStopAction(act);
                        StopTracking();
                        Params.IsOpenBDE = false;
                        Params.IsLoading = string.Empty;
                        Params.Active = false;
                    }
                    else
                    {
                        Params.IsWSSending = true;

                        await WcfCallHelper.SafeCallWcfService(
                            System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                            async () =>
                            {
                                // Queued offline actions are uploaded first so the server receives
                                // them before this Go.
                                if (!Params.Offline && OfflineService.HasOfflineActions())
                                {
                                    await OfflineService.UploadAllActionsAsync(this);
                                }

                                StopCompleted(await GetServiceClient().GoAsync(new GoRequest(
                                        Session.WSLogin,
                                        act,
                                        Params.IsTracking,
                                        eventInfoRemark,
                                        App.UserSettings.GetVersion()
                                    )));
                            },

                            _ =>
                            {
                                Params.IsLoading = string.Empty;
                                StPage.btnActivity.IsVisible = true;
                            }
                        );
                    }
                }

                // Runs after both the offline and the online path, so the button is shown again
                // even while the response handler is still queued on the main thread.
                Params.IsLoading = string.Empty;
                StPage.btnActivity.IsVisible = true;

            }
            catch (Exception e)
            {
                App.UserSettings.WriteProtocol($"Go failed(1). Exception: {e.Message}{Environment.NewLine}InnerException: {e.InnerException}");

                await WebLogService.Instance.SendErrorToServer(e, nameof(InternalStopActivity), "");

                Params.IsLoading = string.Empty;
                StPage.btnActivity.IsVisible = true;
                StPage.SetMissionSelectionVisibility();
            }
        }

        /// <summary>
        /// Processes the Go response on the main thread. The alarm is stopped first, whatever the
        /// result. An accepted or successful response clears the mission, refreshes the
        /// next-mission display and stops tracking.
        /// </summary>
        public void StopCompleted(GoResponse e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    App.UserSettings.WriteProtocol("Go Attempt executed");
                    Params.IsWSSending = false;
                    App.DeviceSystem?.StopAlarm();

                    if (e.GoResult == ActionControllerResult.Success || e._oAccepted == true)
                    {
                        App.UserSettings.WriteProtocol("Go Completed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.GoResult.ToString() + ", Accepted: " + e._oAccepted.ToString());

                        // The queued Go action is deleted here on acceptance; a non-success code
                        // that was accepted is still reported to the user.
                        Control.OfflineDataController.DeleteGoWsActions(Params.CurrentActionId);
                        if (e.GoResult != ActionControllerResult.Success)
                        {
                            if (e.GoResult == ActionControllerResult.ReNeeded)
                            {
                                this.ReConfirm(e._oMessage, e._oMessageCaption);
                            }
                            else
                            {
                                ErrorCodeError(e.GoResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            }
                        }

                        // Temporary addition files and additional info are cleared on the non-BDE
                        // side; the BDE handler passes true instead.
                        Pending.DeleteTemporaryAdditionsFiles(false);
                        Mission.ClearMission();
                        Mission.ClearAdditionalInfo(false);

                        // The next-mission display is rebuilt from the mission list for
                        // mission-selection roles, and from the QR next-mission query otherwise.
                        if (Params.CurrentRole.UseMissionSelection)
                        {
                            await RefreshCurrentMission();
                        }
                        else
                        {
                            await RefreshQrCodeNextMission();
                        }

                        Params.Active = false;
                        StopTracking();
                    }
                    else if (e.GoResult != ActionControllerResult.Success)
                    {
                        App.UserSettings.WriteProtocol("Go failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.GoResult.ToString());
                        Params.IsLoading = string.Empty;
                        if (e.GoResult == ActionControllerResult.ReNeeded)
                        {
                            this.ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else if (e.GoResult == ActionControllerResult.SessionExpired)
                        {
                            Params.LoggedIn = false;
                            Params.NeedReLogin = true;
                            ErrorCodeError(e.GoResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                        else if (e.GoResult == ActionControllerResult.MissionNotAllowed)
                        {
                            ErrorCodeError(e.GoResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            Params.IsLoading = string.Empty;
                            Mission.ClearMission();
                            Mission.ClearAdditionalInfo(false);

                            Params.Active = false;
                            StopTracking();
                        }
                        else
                        {
                            ErrorCodeError(e.GoResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            Params.IsLoading = string.Empty;
                        }
                    }
                    else
                    {
                        StopTracking();
                        MessageHandler.SendMessage(AppResource.Error_Internal);
                        Params.IsLoading = string.Empty;
                    }
                    // This branch runs for any failed response that was not accepted, including
                    // ones already handled above. In that case the queued Go action is deleted
                    // again and the activity is marked active again, because the worker is still
                    // on the job. MissionNotAllowed is the exception: the mission has already been
                    // cleared, so it stays inactive.
                    if (e.GoResult != ActionControllerResult.Success && e._oAccepted != true)
                    {
                        Control.OfflineDataController.DeleteGoWsActions(Params.CurrentActionId);
                        if (e.GoResult != ActionControllerResult.MissionNotAllowed)
                        {
                            Params.Active = true;
                        }
                    }
                    Params.IsLoading = string.Empty;
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol($@"Go failed. Exception: {ex.Message}{Environment.NewLine}InnerException: {ex.InnerException}");

                    await WebLogService.Instance.SendErrorToServer(ex, nameof(StopCompleted), "");

                    // Same exception mapping as the start handler; every path here leaves the
                    // activity inactive.
                    if (ex.InnerException is System.ServiceModel.ActionNotSupportedException)
                    {
                        await this.CheckVersion();
                    }
                    else if (ex.InnerException is System.Net.WebException
                        || ex.InnerException is System.ServiceModel.EndpointNotFoundException
                        || ex.InnerException is System.TimeoutException)
                    {
                        Params.InternetWorking = false;
                        Params.Offline = true;
                        Params.Active = false;
                    }
                    else
                    {
                        ErrorHandler.SendError(ex);
                    }
                    Params.Active = false;
                    Params.IsLoading = string.Empty;
                }
                finally
                {
                    // Releases the action id and loading text after every outcome.
                    Params.CurrentActionId = 0;
                    Params.IsLoading = string.Empty;
                }
            });
        }

        /// <summary>
        /// Requests the GPS tolerance for a client number and waits until the completion handler
        /// has run. The flag is cleared first so that an earlier response cannot end the wait at
        /// once.
        /// </summary>
        public async Task getAdressGPSPositionToleranceSync(Login _login, string _ClientNumber, string _version)
        {
            this.GPSPositionToleranceResponded = false;
            App.UserSettings.WriteProtocol("Attempt to get Adress GPS Postion Tolerance");
            await WcfCallHelper.SafeCallWcfService(
              System.Reflection.MethodBase.GetCurrentMethod()?.Name,
              async () =>
              {
                  Client_getAdressGPSPositionToleranceCompleted(await GetServiceClient().getAdressGPSPositionToleranceAsync(new getAdressGPSPositionToleranceRequest(
                      _login,
                      _ClientNumber,
                      App.UserSettings.GetVersion()
                  )));
              },
              e =>
              {
                  ErrorHandler.SendError(e);
                  throw new Exception(e.Message, e.InnerException);
              }
            );
            int TimeoutCounter = 0;
            // Polls the flag with a fixed delay. The counter breaks out once it passes 900, so the
            // method gives up after 901 waits even if no response has been handled.
            while (!this.GPSPositionToleranceResponded)
            {
                TimeoutCounter++;
                await Task.Delay(Constants.WEBSERVICE_SYNC_DELAY_MS);
                if (TimeoutCounter > 900)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reloads the mission list into MissionController and shows either the no-missions message
        /// or today's next mission as HTML.
        /// </summary>
        public async Task RefreshCurrentMission()
        {
            await MissionsService.InitMissionController(GetServiceClient(), MissionController.Instance);
            if (MissionController.Instance.IsEmpty)
            {
                Mission.NextMission = HtmlMessageService.GetNoMissionsScheduledMessage();
            }
            else
            {
                //Select the mission for today
                MissionController.Instance.SelectToday();
                var html = await MissionsService.GetNextMissionHtml(GetServiceClient(), MissionController.Instance.NextMissionId);
                Mission.NextMission = HtmlMessageService.CreateNextMissionHtml(html);
            }

        }

        /// <summary>
        /// Fetches the next mission for QR roles; a null or empty answer shows the no-missions
        /// message instead.
        /// </summary>
        public async Task RefreshQrCodeNextMission()
        {
            var html = await MissionsService.GetQrCodeNextMissionHtml(GetServiceClient());
            Mission.NextMission = string.IsNullOrEmpty(html)
                ? HtmlMessageService.GetNoMissionsScheduledMessage()
                : HtmlMessageService.CreateNextMissionHtml(html);

        }

        #endregion

        #region BDE Methods

        /// <summary>
        /// Processes the BDE start response on the main thread. It mirrors StartCompleted but
        /// stores the BDE id and does not change Active, the alarm or mission data.
        /// </summary>
        public void Client_ComeBDECompleted(ComeBDEResponse e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    App.UserSettings.WriteProtocol("BDE: Come Attempt executed");
                    Params.IsWSSending = false;
                    if (!Params.IsSendingOffline)
                    {
                        Params.IsLoading = string.Empty;
                    }

                    if (e.ComeBDEResult == ActionControllerResult.Success || e._oAccepted == true)
                    {
                        App.UserSettings.WriteProtocol("ComeBDE Completed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.ComeBDEResult.ToString() + ", Accepted: " + e._oAccepted.ToString());

                        Control.OfflineDataController.DeleteComeBdeWsActions(Params.CurrentActionId);
                        if (e.ComeBDEResult != ActionControllerResult.Success)
                        {
                            if (e.ComeBDEResult == ActionControllerResult.ReNeeded)
                            {
                                this.ReConfirm(e._oMessage, e._oMessageCaption);
                            }
                            else
                            {
                                ErrorCodeError(e.ComeBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            }
                        }

                        // Records the BDE id as the last one sent and zeroes the PZE counterpart,
                        // the reverse of StartCompleted.
                        Params.LastSendedBDEID = e._oBDEID;
                        Params.LastSendedPZEID = 0;

                        Params.BDEID = e._oBDEID;
                        Params.IsBDEIDOffline = false;
                    }
                    else if (e.ComeBDEResult != ActionControllerResult.Success)
                    {
                        App.UserSettings.WriteProtocol("BDE: ComeBDE failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.ComeBDEResult.ToString());
                        if (e.ComeBDEResult == ActionControllerResult.ReNeeded)
                        {
                            this.ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else if (e.ComeBDEResult == ActionControllerResult.SessionExpired)
                        {
                            Params.LoggedIn = false;
                            Params.NeedReLogin = true;
                            ErrorCodeError(e.ComeBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                        else
                        {
                            ErrorCodeError(e.ComeBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }
                    // Runs after both branches, so the queued ComeBDE action is deleted whatever
                    // the result code.
                    Control.OfflineDataController.DeleteComeBdeWsActions(Params.CurrentActionId);
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol("BDE: ComeBDE failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                    if (ex.InnerException is System.ServiceModel.ActionNotSupportedException)
                    {
                        await this.CheckVersion();
                    }
                    else if (ex.InnerException is System.Net.WebException)
                    {
                        Params.InternetWorking = false;
                        ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
                    }
                    else
                    {
                        ErrorHandler.SendError(ex);
                    }
                }
                finally
                {
                    // Releases the action id even after exceptions.
                    Params.CurrentActionId = 0;
                }
            });
        }

        /// <summary>
        /// Processes the BDE end response on the main thread. Acceptance deletes the queued action,
        /// clears BDE temporary files, the mission and BDE additional info.
        /// </summary>
        public void Client_GoBDECompleted(GoBDEResponse e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    App.UserSettings.WriteProtocol("BDE: Go Attempt executed");
                    Params.IsWSSending = false;
                    if (e.GoBDEResult == ActionControllerResult.Success || e._oAccepted == true)
                    {
                        App.UserSettings.WriteProtocol("GoBDE Completed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.GoBDEResult.ToString() + ", Accepted: " + e._oAccepted.ToString());

                        Control.OfflineDataController.DeleteGoBdeWsActions(Params.CurrentActionId);
                        if (e.GoBDEResult != ActionControllerResult.Success)
                        {
                            if (e.GoBDEResult == ActionControllerResult.ReNeeded)
                            {
                                this.ReConfirm(e._oMessage, e._oMessageCaption);
                            }
                            else
                            {
                                ErrorCodeError(e.GoBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            }
                        }

                        Pending.DeleteTemporaryAdditionsFiles(true);
                        Mission.ClearMission();
                        Mission.ClearAdditionalInfo(true);
                    }
                    else if (e.GoBDEResult != ActionControllerResult.Success)
                    {
                        App.UserSettings.WriteProtocol("BDE: GoBDE failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.GoBDEResult.ToString());
                        if (e.GoBDEResult == ActionControllerResult.ReNeeded)
                        {
                            this.ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else if (e.GoBDEResult == ActionControllerResult.SessionExpired)
                        {
                            Params.LoggedIn = false;
                            Params.NeedReLogin = true;
                            ErrorCodeError(e.GoBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                        else
                        {
                            ErrorCodeError(e.GoBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }
                    else
                    {
                        MessageHandler.SendMessage(AppResource.Error_Internal);
                    }
                    // Any response that was not accepted also removes its queued GoBDE action, so
                    // it is not uploaded again.
                    if (e._oAccepted != true)
                    {
                        Control.OfflineDataController.DeleteGoBdeWsActions(Params.CurrentActionId);
                    }
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol("BDE: GoBDE failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                    if (ex.InnerException is System.ServiceModel.ActionNotSupportedException)
                    {
                        await this.CheckVersion();
                    }
                    else if (ex.InnerException is System.Net.WebException)
                    {
                        Params.InternetWorking = false;
                        ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
                    }
                    else
                    {
                        ErrorHandler.SendError(ex);
                    }
                }
                finally
                {
                    // The loading text is cleared only outside an offline upload, which keeps
                    // control of it otherwise.
                    if (!Params.IsSendingOffline)
                    {
                        Params.IsLoading = string.Empty;
                    }
                    Params.CurrentActionId = 0;
                }
            });
        }

        #endregion
        /// <summary>
        /// Shows the prompt and returns its text. Null or empty text reopens the same prompt
        /// recursively, so only non-empty input ends it; an exception is logged and yields an empty
        /// string.
        /// </summary>
        private async Task<string> OpenPrompt(PromptConfig PConf)
        {
            try
            {
                var result = await UserDialogs.Instance.PromptAsync(PConf);
                var reMessage = result.Text;
                if (string.IsNullOrEmpty(reMessage))
                {
                    reMessage = await OpenPrompt(PConf);
                }
                return reMessage;
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("PromptAsync 5");
                App.UserSettings.WriteProtocol(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Loads the HTML for MissionController's next mission and shows it. The assignment is
        /// posted to the main thread because the page binds to Mission.NextMission.
        /// </summary>
        public async Task ShowNextMission()
        {
            Params.IsLoading = AppResource.Field_Loading;
            try
            {
                var html = await MissionsService.GetNextMissionHtml(GetServiceClient(), MissionController.Instance.NextMissionId);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Mission.NextMission = HtmlMessageService.CreateNextMissionHtml(html);
                });
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("ShowNextMission failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
            }
            finally
            {
                Params.IsLoading = string.Empty;
            }
        }


        /// <summary>
        /// Connectivity callback, registered in the constructor. The connection test runs on every
        /// change, but queued offline actions are uploaded only when the new state is connected.
        /// </summary>
        private async void OnConnectivityChanged(bool connected)
        {
            await WcfCallHelper.TestInternetConnection();

            if (connected)
            {
                await OfflineService.UploadAllActionsAsync(this);
            }
        }
    }
}

/*
 * Records the start ("come") and stop ("go") of a BDE activity for the BDE page, with the current
 * GPS position. If the connection works, it sends them to the WCF service (ComeBDE/GoBDE). If not,
 * it stores them in the local SQLite database as a WSAction row plus an offline-data row. Each
 * service response is handled on the main thread by a completion method that updates the shared
 * singletons (Parameters, MissionObject, PendingJobs). A ReNeeded result leads to a reconfirmation
 * prompt, and an unsupported action triggers CheckVersion. ComeBDESync and GoBDESync wait for the
 * handlers by polling the public Responded flags.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SQLite;
using ServiceReference1;
using BraleTec;
using BraleTec.Helpers;
using BraleTec.Services;
using BraleTec.Control;
using BraleTec.Model;
using AppResource = BraleTec.Resources.AppResource;

namespace BraleTec;

/// <summary>
/// Holds no activity data of its own; every lasting effect goes into the singleton Parameters,
/// MissionObject and PendingJobs instances cached in the constructor. Base-class ErrorHandler,
/// ErrorCodeError and GetServiceClient do the reporting and the service access.
/// </summary>
internal class BDEPageController : ConnectionController
{
    private readonly QRCodeController? QRController;
    /// <summary>
    /// Filled in the constructor from the singletons' Instance properties, so this controller and
    /// other code share the same state objects.
    /// </summary>
    private Parameters Params = null!;
    private MissionObject Mission = null!;
    private SessionObject Session = null!;
    private PendingJobs Pending = null!;
    /// <summary>
    /// Used only to show btnActivity again when an activity cannot proceed or an online stop has
    /// been sent.
    /// </summary>
    private BDEPage BDEPage;

    public BDEPageController(BDEPage _BDEPage) : base(ErrorHandler, MessageHandler)
    {
        BDEPage = _BDEPage; 
        this.Params = Parameters.Instance;
        this.Mission = MissionObject.Instance;
        this.Session = SessionObject.Instance;
        this.Pending = PendingJobs.Instance;
        this.QRController = new QRCodeController(ErrorHandler);
    }

    /// <summary>
    /// Reset to false when StartActivity begins. Set to true when StartActivityBdeCompleted
    /// finishes or when location is unavailable, which lets ComeBDESync stop polling.
    /// </summary>
    public bool ComeBDEResponded = false;
    /// <summary>
    /// True after the service accepted the come, or after the offline path or a network failure
    /// switched to offline mode.
    /// </summary>
    public bool ComeBDEResult = false;
    /// <summary>
    /// Counterpart of ComeBDEResponded for stops: reset in StopActivity, set in
    /// StopActivityBdeCompleted's finally or when location is unavailable.
    /// </summary>
    public bool GoBDEResponded = false;

    /// <summary>
    /// Queues the handling on the main thread and returns at once, so code awaiting the service
    /// call continues before this body runs.
    /// </summary>
    private void Client_CheckVersionCompleted(ServiceReference1.CheckVersionResponse e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                App.UserSettings.WriteProtocol("BDE: CheckVersion Attempt executed");

                if (e.CheckVersionResult == ActionControllerResult.Success)
                {
                    ErrorHandler.SendError(new Exception(AppResource.Error_Internal));
                }
                else if (e.CheckVersionResult != ActionControllerResult.Success)
                {
                    App.UserSettings.WriteProtocol("BDE: CheckVersion failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.CheckVersionResult);
                    // A ReNeeded result asks the user for a reconfirmation text through ReConfirm.
                    // Any other failure code is shown through ErrorCodeError with the server's
                    // message type, caption and text.
                    if (e.CheckVersionResult == ActionControllerResult.ReNeeded)
                    {
                        ReConfirm(e._oMessage, e._oMessageCaption);
                    }
                    else
                    {
                        ErrorCodeError(e.CheckVersionResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("BDE: CheckVersion BDE failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);

                // A WebException inner exception is taken as lost connectivity: InternetWorking
                // goes false, so the next start or stop takes the offline SQLite path.
                if (ex.InnerException is System.Net.WebException)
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
                // While offline data is being sent, the loading text belongs to that process and
                // is left alone.
                if (!Params.IsSendingOffline)
                {
                    Params.IsLoading = string.Empty;
                }
            }
        });
    }

    /// <summary>
    /// Asks the service to check this app version against the login. It is called when a response
    /// handler meets an ActionNotSupportedException, meaning the service did not recognise the
    /// action.
    /// </summary>
    public async Task CheckVersion()
    {
        Params.IsLoading = AppResource.Text_ConnectingToServer;

        try
        {
            // The error callback reports the failure and then throws again with the same message
            // and inner exception; the catch below logs whatever escapes SafeCallWcfService.
            await WcfCallHelper.SafeCallWcfService(MethodInfo.GetCurrentMethod()?.Name, async () =>
            {
                Client_CheckVersionCompleted(await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).CheckVersionAsync(new (Session.WSLogin, App.UserSettings.GetVersion())));
            }, exception =>
            {
                ErrorHandler.SendError(exception);
                throw new Exception(exception.Message, exception.InnerException);
            });
    
        }
        catch (Exception ex)
        {
            App.UserSettings.WriteProtocol("BDE: CheckVersionAsync failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
            ErrorHandler.SendError(ex);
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
    /// Builds an ActivityV2 for the come and either sends it to ComeBDE or stores it offline.
    /// Online, the outcome arrives later in StartActivityBdeCompleted, so callers that need it use
    /// ComeBDESync.
    /// </summary>
    public async Task StartActivity(DateTime? DateTimeActivity)
    {
        if (Params.GPSActive)
        {
            // Location permission is requested only when GPS is enabled in Parameters. A denial
            // shows up below as a GPS result code and is not handled here.
            if (!await PermissionsService.LocationGranted())
            {
                await PermissionsService.RequestLocationPermission();
            }
        }

        ComeBDEResponded = false;
        // StartCode is cleared before the activity is built, so Clientnumber is always sent or
        // stored as an empty string.
        Mission.StartCode = "";

        if (!Params.Offline)
        {
            Params.IsLoading = AppResource.Text_ConnectingToServer;
        }

        // The offset is taken for the activity time or, if none is given, for now. For example, a
        // local zone at UTC+2 gives GetUtcOffset 02:00 and TotalMinutes 120.
        ActivityV2 act = new()
        {
            ActivityDateTime = DateTimeActivity,
            ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTimeActivity ?? DateTime.Now).TotalMinutes,
            ZoneID = App.DeviceSystem.GetTimeZoneID(),
            Clientnumber = Mission.StartCode,
            GPSLatitude = 0,
            GPSLongitude = 0,
            LocationAccuracy = 0,
            CommissionNumber = Params.BDECommissionNumber,
            WorkCode = Params.BDEWorkCode,
            MissionID = 0,
        };

        // GetCurrentPosition is given Params.GPSMinAccuracy; a fix worse than that comes back as
        // AccuracyOutOfTolerance, which is still used below.
        GPSResult gpsResult = await GetCurrentPosition(Params.GPSMinAccuracy);
        App.Log($"Location: Code {gpsResult.Result} LAT {gpsResult.LAT}, LONG {gpsResult.LONG}, Acc. {gpsResult.Accuracy}");

        // With location switched off or not granted, the start is abandoned: the button is shown
        // again and ComeBDEResponded is set so a waiting ComeBDESync returns at once.
        if (gpsResult.Result is GPSResult.ResultCode.LocationDisabled or GPSResult.ResultCode.LocationWhenInUseNotGranted)
        {
            Params.IsLoading = string.Empty;
            BDEPage.btnActivity.IsVisible = true;
            ComeBDEResponded = true;
            return;
        }

        if (gpsResult.Result == GPSResult.ResultCode.Success || gpsResult.Result == GPSResult.ResultCode.AccuracyOutOfTolerance)
        {
            act.GPSLatitude = (float)gpsResult.LAT;
            act.GPSLongitude = (float)gpsResult.LONG;
            // A missing accuracy is stored as 0. The fallback branch uses -1 instead, so the two
            // cases stay distinguishable.
            act.LocationAccuracy = gpsResult.Accuracy == null ? 0 : (float)gpsResult.Accuracy;
        }
        else
        {
            // Any other GPS result falls back to the coordinates kept on the mission, and a log
            // entry is sent to the server since the user was still allowed to go on.
            act.GPSLatitude = Mission.GPSLatitude;
            act.GPSLongitude = Mission.GPSLongitude;
            act.LocationAccuracy = -1;

            //log to server, if user was able to start / stop activity
            await WebLogService.Instance.SendLogToServer(nameof(StartActivity), $"BDE - GPS Result (but user was allowed to continue): {gpsResult.Result}");

        }

        // The choice between online and offline rests on InternetWorking, which the response
        // handlers clear on network failures; Offline only decides whether the loading text is
        // shown.
        if (Params.InternetWorking)
        {
            App.Log("BDE: Attempt to come with tracking");
            Params.IsLoading = AppResource.Text_ConnectingToServer;
            Params.IsWSSending = true;

            await WcfCallHelper.SafeCallWcfService(MethodInfo.GetCurrentMethod()?.Name, async () =>
                {
                    StartActivityBdeCompleted(await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).ComeBDEAsync(new(Session.WSLogin, act, App.UserSettings.GetVersion())));
                },
                exception =>
                {
                    Params.IsLoading = string.Empty;
                    ErrorHandler.SendError(exception);
                    throw new Exception(exception.Message, exception.InnerException);
                });
        }
        else
        {
            //Aktionstabelle

            using var db = new SQLiteConnection(App.DeviceSystem.GetDBPath(), true);
            //create new row in aktionen table 
            db.Insert(new WSAction() { ActionDateTime = DateTime.Now, isComeBDE = true });
            //get id from aktionen table
            int actionId = db.QueryWsActions().Last().Id;
            // The Id of the last row QueryWsActions returns is taken as this action's id; the
            // offline row below links to it through Action.
            Params.CurrentActionId = actionId;

            // The offline row copies the full WSLogin credentials and every activity field, so it
            // can later be sent without the current session.
            try
            {
                db.Insert(new ComeBDEOfflineData()
                {
                    Action = actionId,
                    AppCodeField = SessionObject.Instance.WSLogin.AppCode,
                    CompanyNumberField = SessionObject.Instance.WSLogin.CompanyNumber,
                    DeviceIDField = SessionObject.Instance.WSLogin.DeviceID,
                    DeviceNameField = SessionObject.Instance.WSLogin.DeviceName,
                    InitialsField = SessionObject.Instance.WSLogin.Initials,
                    PasswordHashField = SessionObject.Instance.WSLogin.PasswordHash,
                    ActivityDateTimeField = act.ActivityDateTime,
                    ActivityTimeZoneOffsetMinutesField = act.ActivityTimeZoneOffsetMinutes,
                    ClientnumberField = act.Clientnumber,
                    CommissionNumberField = act.CommissionNumber,
                    GPSLatitudeField = act.GPSLatitude,
                    GPSLongitudeField = act.GPSLongitude,
                    LocationAccuracyField = act.LocationAccuracy,
                    WorkCodeField = act.WorkCode,
                    ZoneIDField = act.ZoneID,
                    _version = App.UserSettings.GetVersion(),
                });

                // Until the come reaches the server, BDEID holds the id of the last stored offline
                // come row. IsBDEIDOffline below marks it as such.
                Params.BDEID = OfflineDataController.QueryLastComeBdeOfflineData(db);
                // Come switches BDEActive to Ende and go switches it back to Start, so the state
                // says which of the two actions comes next.
                Params.BDEActive = Parameters.ActiveState.Ende;
            }
            catch (Exception ex)
            {
                // If storing fails, the error is logged and sent to the server, and BDEActive
                // keeps its previous value.
                Params.IsLoading = string.Empty;
                App.UserSettings.WriteProtocol("BDE Come failed(1). Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                await WebLogService.Instance.SendErrorToServer(ex, nameof(StartActivity), nameof(BDEPageController));

            }

            // These flags mark both BDE and PZE ids as offline and report the come as done, so
            // ComeBDESync does not wait for a response.
            if (!Params.InternetWorking)
            {
                Params.Offline = true;
                Params.IsBDEIDOffline = true;
                Params.IsPZEIDOffline = true;
                ComeBDEResult = true;
                Params.CurrentActionId = 0;
            }
        }
    }

    /// <summary>
    /// Handles the ComeBDE response on the main thread. In every outcome, including the early
    /// returns in catch, the finally resets CurrentActionId and sets ComeBDEResponded.
    /// </summary>
    private void StartActivityBdeCompleted(ServiceReference1.ComeBDEResponse e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                Params.IsWSSending = false;

                if (!Params.IsSendingOffline)
                {
                    Params.IsLoading = string.Empty;
                }

                App.UserSettings.WriteProtocol("BDE: Come Attempt executed");

                
                // Cleared before evaluating the response, so it ends up true only when the come is
                // accepted or the app falls back to offline mode.
                ComeBDEResult = false;

                // _oAccepted lets the server take the come even with a non-success code. The code
                // is still shown to the user, but the activity is recorded as started.
                if (e.ComeBDEResult == ActionControllerResult.Success || e._oAccepted)
                {
                    App.UserSettings.WriteProtocol("ComeBDE Completed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.ComeBDEResult + ", Accepted: " + e._oAccepted);

                    // Removes the pending come actions for the current action id, since the server
                    // now has this come.
                    OfflineDataController.DeleteComeBdeWsActions(Params.CurrentActionId);

                    if (e.ComeBDEResult != ActionControllerResult.Success)
                    {
                        if (e.ComeBDEResult == ActionControllerResult.ReNeeded)
                        {
                            ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else
                        {
                            ErrorCodeError(e.ComeBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }
                    
                    // The server's BDE id replaces any offline one, and LastSendedPZEID is reset
                    // to 0.
                    ComeBDEResult = true;
                    Params.BDEActive = Parameters.ActiveState.Ende;
                    Params.LastSendedBDEID = e._oBDEID;
                    Params.LastSendedPZEID = 0;
                    Params.BDEID = e._oBDEID;
                    Params.IsBDEIDOffline = false;
                    Params.IsLoading = string.Empty;

                }
                else if (e.ComeBDEResult != ActionControllerResult.Success)
                {
                    App.UserSettings.WriteProtocol("BDE: ComeBDE failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.ComeBDEResult);
                    if (e.ComeBDEResult == ActionControllerResult.ReNeeded)
                    {
                        ReConfirm(e._oMessage, e._oMessageCaption);
                    }
                    else if (e.ComeBDEResult == ActionControllerResult.SessionExpired)
                    {
                        // An expired session marks the user as logged out and needing a new login
                        // before the error is shown.
                        Params.LoggedIn = false;
                        Params.NeedReLogin = true;
                        ErrorCodeError(e.ComeBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                    }
                    else
                    {
                        ErrorCodeError(e.ComeBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                    }
                }
                
                // Runs in both branches, so the come actions for this id are removed whether the
                // server accepted or refused the come.
                OfflineDataController.DeleteComeBdeWsActions(Params.CurrentActionId);

                Params.IsLoading = string.Empty;
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("BDE: ComeBDE failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                await WebLogService.Instance.SendErrorToServer(ex, nameof(StartActivityBdeCompleted), nameof(BDEPageController));

                Params.IsLoading = string.Empty;

                // An unsupported action leads to a version check. Returning here still runs the
                // finally, so ComeBDEResponded is set.
                if (ex.InnerException is ActionNotSupportedException)
                {
                    await CheckVersion();
                    return;
                }

                // Network-type failures switch the app to offline mode and count the come as done,
                // so the caller continues as if it had worked offline.
                if (ex.InnerException is System.Net.WebException ||
                    ex.InnerException is EndpointNotFoundException ||
                    ex.InnerException is TimeoutException)
                {
                    Params.InternetWorking = false;
                    Params.Offline = true;
                    ComeBDEResult = true;
                    return;
                }

                ErrorHandler.SendError(ex);
            }
            finally
            {
                // Resetting the action id here ensures a later response cannot delete actions
                // belonging to another come or go.
                Params.CurrentActionId = 0;
                ComeBDEResponded = true;
            }
        });
    }

    /// <summary>
    /// Mirrors StartActivity for a stop via GoBDE, but all of it is wrapped in a try whose catch
    /// logs the error and sends it to the server.
    /// </summary>
    public async Task StopActivity(DateTime? DateTimeActivity)
    {
        if (Params.GPSActive)
        {
            if (!await PermissionsService.LocationGranted())
            {
                await PermissionsService.RequestLocationPermission();
            }
        }

        try
        {
            GoBDEResponded = false;
            // EndCode is cleared first, so Clientnumber is always an empty string for stops.
            Mission.EndCode = "";

            if (!Params.Offline)
            {
                Params.IsLoading = AppResource.Text_ConnectingToServer;
            }

            ActivityV2 act = new()
            {
                ActivityDateTime = DateTimeActivity,
                ActivityTimeZoneOffsetMinutes = TimeZoneInfo.Local.GetUtcOffset(DateTimeActivity ?? DateTime.Now).TotalMinutes,
                ZoneID = App.DeviceSystem.GetTimeZoneID(),
                Clientnumber = Mission.EndCode,
                GPSLatitude = 0,
                GPSLongitude = 0,
                LocationAccuracy = 0,
                CommissionNumber = Params.BDECommissionNumber,
                WorkCode = Params.BDEWorkCode,
                MissionID = 0,
            };

            GPSResult gpsResult = await GetCurrentPosition(Params.GPSMinAccuracy);
            App.Log($"Location: Code {gpsResult.Result} LAT {gpsResult.LAT}, LONG {gpsResult.LONG}, Acc. {gpsResult.Accuracy}");

            // As in StartActivity, missing location aborts the stop and sets GoBDEResponded so
            // GoBDESync does not wait.
            if (gpsResult.Result is GPSResult.ResultCode.LocationDisabled or GPSResult.ResultCode.LocationWhenInUseNotGranted)
            {
                Params.IsLoading = string.Empty;
                BDEPage.btnActivity.IsVisible = true;
                GoBDEResponded = true;
                return;
            }

            if (gpsResult.Result == GPSResult.ResultCode.Success || gpsResult.Result == GPSResult.ResultCode.AccuracyOutOfTolerance)
            {
                act.GPSLatitude = (float)gpsResult.LAT;
                act.GPSLongitude = (float)gpsResult.LONG;
                act.LocationAccuracy = gpsResult.Accuracy == null ? 0 : (float)gpsResult.Accuracy;
            }
            else
            {
                act.GPSLatitude = Mission.GPSLatitude;
                act.GPSLongitude = Mission.GPSLongitude;
                // The -1 accuracy marks coordinates taken from the mission instead of a current
                // fix.
                act.LocationAccuracy = -1;

                //log to server, if user was able to start / stop activity
                await WebLogService.Instance.SendLogToServer(nameof(StartActivity), $"BDE - GPS Result (but user was allowed to continue): {gpsResult.Result}");

            }

            if (Params.InternetWorking)
            {
                // GoBDE takes a remark argument; an empty one is always sent from here.
                string eventInfoRemark = string.Empty;

                App.UserSettings.WriteProtocol("BDE: Attempt to stop");
                Params.IsLoading = AppResource.Text_ConnectingToServer;
                Params.IsWSSending = true;
                // The response goes to StopActivityBdeCompleted, which posts its work to the main
                // thread.
                await WcfCallHelper.SafeCallWcfService(MethodInfo.GetCurrentMethod()?.Name, async () =>
                    {
                        StopActivityBdeCompleted(await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).GoBDEAsync(new(Session.WSLogin,
                        act,
                        eventInfoRemark,
                        App.UserSettings.GetVersion())));
                    },
                    exception =>
                    {
                        Params.IsLoading = string.Empty;
                        ErrorHandler.SendError(exception);
                        throw new Exception(exception.Message, exception.InnerException);
                    });

                // Online, these run right after the call returns, while StopActivityBdeCompleted
                // may still run later on the main thread; its finally releases GoBDESync.
                Params.IsLoading = string.Empty;
                BDEPage.btnActivity.IsVisible = true;
            }
            else
            {
                //Aktionstabelle
                using var db = new SQLiteConnection(App.DeviceSystem.GetDBPath(), true);
                //create new row in aktionen table 
                db.Insert(new WSAction() { ActionDateTime = DateTime.Now, isGoBDE = true });
                //get id from aktionen table
                int actionId = db.QueryWsActions().Last().Id;
                Params.CurrentActionId = actionId;

                try
                {
                    // Stores the stop with the same fields and credentials as the offline come
                    // row, linked to the new WSAction through Action.
                    db.Insert(new GoBDEOfflineData()
                    {
                        Action = actionId,
                        AppCodeField = SessionObject.Instance.WSLogin.AppCode,
                        CompanyNumberField = SessionObject.Instance.WSLogin.CompanyNumber,
                        DeviceIDField = SessionObject.Instance.WSLogin.DeviceID,
                        DeviceNameField = SessionObject.Instance.WSLogin.DeviceName,
                        InitialsField = SessionObject.Instance.WSLogin.Initials,
                        PasswordHashField = SessionObject.Instance.WSLogin.PasswordHash,
                        ActivityDateTimeField = act.ActivityDateTime,
                        ActivityTimeZoneOffsetMinutesField = act.ActivityTimeZoneOffsetMinutes,
                        ClientnumberField = act.Clientnumber,
                        CommissionNumberField = act.CommissionNumber,
                        GPSLatitudeField = act.GPSLatitude,
                        GPSLongitudeField = act.GPSLongitude,
                        LocationAccuracyField = act.LocationAccuracy,
                        WorkCodeField = act.WorkCode,
                        ZoneIDField = act.ZoneID,
                        _version = App.UserSettings.GetVersion(),
                    });

                    // Set only when the offline row was stored; on failure BDEActive stays
                    // unchanged and the error is only logged.
                    Params.BDEActive = Parameters.ActiveState.Start;
                }
                catch (Exception ex)
                {
                    Params.IsLoading = string.Empty;
                    App.UserSettings.WriteProtocol("BDE Go failed(1). Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);

                }

                // Clears the action id after storing, so it does not carry over to the next
                // action; GoBDESync does not wait because Offline is now true.
                if (!Params.InternetWorking)
                {
                    Params.Offline = true;
                    Params.CurrentActionId = 0;
                    Params.IsLoading = string.Empty;
                }
            }
        }

        catch (Exception ex)
        {
            // Catches failures from location, SQLite or the service call outside the inner
            // handlers; nothing is shown to the user here.
            App.UserSettings.WriteProtocol(
                $"BDE Stop failed(1). Exception: {ex.Message}{Environment.NewLine}InnerException: {ex.InnerException}");
            await WebLogService.Instance.SendErrorToServer(ex, nameof(StopActivity), "");
        }

    }

    /// <summary>
    /// Handles the GoBDE response on the main thread. Any outcome that does not throw leaves
    /// BDEActive at Start: on success or acceptance in the first branch, and through the
    /// !_oAccepted block otherwise.
    /// </summary>
    private void StopActivityBdeCompleted(ServiceReference1.GoBDEResponse e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                App.UserSettings.WriteProtocol("BDE: Go Attempt executed");

                Params.IsWSSending = false;

                // As with come, an accepted stop counts as done even with a non-success code,
                // which is still reported to the user.
                if (e.GoBDEResult == ActionControllerResult.Success || e._oAccepted)
                {
                    App.UserSettings.WriteProtocol("GoBDE Completed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.GoBDEResult + ", Accepted: " + e._oAccepted);

                    OfflineDataController.DeleteGoBdeWsActions(Params.CurrentActionId);

                    if (e.GoBDEResult != ActionControllerResult.Success)
                    {
                        if (e.GoBDEResult == ActionControllerResult.ReNeeded)
                        {
                            ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else
                        {
                            ErrorCodeError(e.GoBDEResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }

                    // A completed stop ends the mission: temporary addition files are deleted and
                    // the mission and its additional info are cleared, and only in this branch.
                    Pending.DeleteTemporaryAdditionsFiles(true);
                    Mission.ClearMission();
                    Mission.ClearAdditionalInfo(true);
                    Params.BDEActive = Parameters.ActiveState.Start;

                }
                else if (e.GoBDEResult != ActionControllerResult.Success)
                {
                    App.UserSettings.WriteProtocol("BDE: GoBDE failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.GoBDEResult);
                    if (e.GoBDEResult == ActionControllerResult.ReNeeded)
                    {
                        ReConfirm(e._oMessage, e._oMessageCaption);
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

                // When the server did not accept the stop, the pending go actions are still
                // removed and the state returns to Start.
                if (!e._oAccepted)
                {
                    OfflineDataController.DeleteGoBdeWsActions(Params.CurrentActionId);
                    Params.BDEActive = Parameters.ActiveState.Start;
                }

                Params.IsLoading = string.Empty;
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("BDE: GoBDE failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                await WebLogService.Instance.SendErrorToServer(ex, nameof(StopActivityBdeCompleted), nameof(BDEPageController));

                Params.IsLoading = string.Empty;

                if (ex.InnerException is ActionNotSupportedException)
                {
                    await CheckVersion();
                    return;
                }

                if (ex.InnerException is System.Net.WebException ||
                    ex.InnerException is EndpointNotFoundException ||
                    ex.InnerException is TimeoutException)
                {
                    Params.InternetWorking = false;
                    Params.Offline = true;
                    return;
                }

                ErrorHandler.SendError(ex);
            }
            finally
            {
                // Always set, so GoBDESync stops polling even after a failure or an early return
                // from catch.
                GoBDEResponded = true;

                if (!Params.IsSendingOffline)
                {
                    Params.IsLoading = string.Empty;
                }

                // Resetting the action id keeps a later response from deleting another action's
                // rows.
                Params.CurrentActionId = 0;
            }
        });
    }

    /// <summary>
    /// Opens a prompt message form with required message and returns entered password.
    /// </summary>
    /// <param name="PConf">Prompt configuration</param>
    /// <returns>Entered value</returns>
    private async Task<string> OpenPrompt(PromptConfig PConf)
    {
        // Any exception from the dialog is logged and turned into an empty string, which the
        // caller then sends as the answer.
        try
        {
            string? inputPrompt = (await UserDialogs.Instance.PromptAsync(PConf)).Text;
            // An empty answer opens the same prompt again, so this only returns once the user
            // enters some text; each retry is a new recursive call.
            if (string.IsNullOrEmpty(inputPrompt))
            {
                inputPrompt = await OpenPrompt(PConf);
            }

            return inputPrompt;
        }
        catch (Exception e)
        {
            // The fixed marker text is written to the protocol first, followed by the exception
            // itself.
            App.UserSettings.WriteProtocol("PromptAsync 4");
            App.UserSettings.WriteProtocol(e);
            return string.Empty;
        }
    }

    /// <summary>
    /// async void: callers cannot await this. A failed service call is reported here and not
    /// thrown again, so it does not escape to the synchronization context.
    /// </summary>
    public async void ReConfirm(string message, string title)
    {
        // Not cancellable, so the user must answer; the answer becomes the reconfirmation text
        // sent to the server.
        PromptConfig PConf = new()
        {
            InputType = InputType.Default,
            IsCancellable = false,
            Message = message,
            OkText = "OK",
            Title = title,
        };

        // Waits for a non-empty answer from OpenPrompt, or an empty string if the dialog failed.
        string ReMessage = await OpenPrompt(PConf);

        // The loading text is cleared again in Client_ReconfimationCompleted unless offline
        // sending is running, or at once when the call fails.
        Params.IsLoading = AppResource.Text_ConnectingToServer;
        await WcfCallHelper.SafeCallWcfService(MethodInfo.GetCurrentMethod()?.Name, async () =>
            {
                Client_ReconfimationCompleted(await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).ReconfimationAsync(new(Session.WSLogin, ReMessage, App.UserSettings.GetVersion())));
            },
            exception =>
            {
                Params.IsLoading = string.Empty;
                ErrorHandler.SendError(exception);
            });
    }

    /// <summary>
    /// Handles the reconfirmation response on the main thread. A further ReNeeded result opens the
    /// prompt again, so prompts repeat as long as the server keeps returning ReNeeded.
    /// </summary>
    private void Client_ReconfimationCompleted(ServiceReference1.ReconfimationResponse e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                Params.IsWSSending = false;
                App.UserSettings.WriteProtocol("BDE: Reconfirmation Attempt executed");

                if (!Params.IsSendingOffline)
                {
                    Params.IsLoading = string.Empty;
                }

                // A successful reconfirmation needs no further handling; only failures are logged
                // and shown.
                if (e.ReconfimationResult != ActionControllerResult.Success)
                {
                    App.UserSettings.WriteProtocol("BDE: Reconfirmation failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.ReconfimationResult);
                    if (e.ReconfimationResult == ActionControllerResult.ReNeeded)
                    {
                        ReConfirm(e._oMessage, e._oMessageCaption);
                    }
                    else
                    {
                        ErrorCodeError(e.ReconfimationResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("BDE: Reconfirmation BDE failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);

                // As in the come and go handlers, an unsupported action triggers a version check,
                // and a WebException switches to offline mode with an internet error message.
                if (ex.InnerException is ActionNotSupportedException)
                {
                    await CheckVersion();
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
        });
    }

    /// <summary>
    /// Starts the activity and, when still online, waits for the response handler by polling
    /// ComeBDEResponded. The wait is skipped when StartActivity ended in offline mode.
    /// </summary>
    public async Task ComeBDESync(DateTime? DateTimeActivity)
    {
        await StartActivity(DateTimeActivity);

        // The counter caps the wait: after 901 delays of WEBSERVICE_SYNC_DELAY_MS the loop ends
        // even without a response. A caller cannot tell this timeout from a response, except by
        // checking ComeBDEResponded.
        int TimeoutCounter = 0;
        if (!Params.Offline)
        {
            while (!ComeBDEResponded)
            {
                TimeoutCounter++;
                await Task.Delay(Constants.WEBSERVICE_SYNC_DELAY_MS);
                // For example, with the flag never set, the counter reaches 901 after the 901st
                // delay and the loop breaks.
                if (TimeoutCounter > 900)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same waiting scheme as ComeBDESync, for a stop, with GoBDEResponded as the flag.
    /// </summary>
    public async Task GoBDESync(DateTime? DateTimeActivity)
    {
        await StopActivity(DateTimeActivity);

        int TimeoutCounter = 0;
        if (!Params.Offline)
        {
            // Returns at once when StopActivity already set GoBDEResponded because location was
            // unavailable.
            while (!GoBDEResponded)
            {
                TimeoutCounter++;
                await Task.Delay(Constants.WEBSERVICE_SYNC_DELAY_MS);
                if (TimeoutCounter > 900)
                {
                    break;
                }
            }
        }
    }
}

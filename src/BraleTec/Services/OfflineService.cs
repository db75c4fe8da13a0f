/*
 * Queues clock-in (come) and clock-out (go) events in the local SQLite database while offline,
 * then replays the queue against the web service. Each saved event is a WSAction row, flagged by
 * kind, plus a payload row whose Action field holds that WSAction's Id. Upload reads the WSAction
 * rows once and sends each to a handler chosen by its flag. The handler rebuilds an ActivityV2
 * from the payload, calls the matching service method, passes the response to a caller-supplied
 * callback and then deletes the queued entry. Shared state flows through Parameters.Instance, and
 * SessionObject supplies the login sent with every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceReference1;
using SQLite;
using BraleTec;
using BraleTec.Control;
using BraleTec.Model;
using BraleTec.RestService;
using BraleTec.Helpers;
using BraleTec.Resources;
using WSAction = BraleTec.Model.WSAction;

namespace BraleTec.Services
{
    public static class OfflineService
    {
        /// <summary>
        /// Persists a clock-in taken while offline. The WSAction is inserted first so its generated
        /// Id exists before the payload row that points to it. The payload copies the session's
        /// login fields and every activity field; a null MissionID is stored as 0.
        /// </summary>
        public static void SaveStartAction(ActivityV2 act)
        {
            App.UserSettings.WriteProtocol("Offline: saving start activity");
            var wsLogin = SessionObject.Instance.WSLogin;
            var parameters = Parameters.Instance;

            using var connection = new SQLiteConnection(App.DeviceSystem.GetDBPath());

            // The isCome flag routes this row to ProcessStartAction on upload. ActionDateTime is
            // DateTime.Now, and that value, not act.ActivityDateTime, is what ProcessStartAction
            // later sends as the activity time.
            var wsAction = new WSAction { ActionDateTime = DateTime.Now, isCome = true };
            connection.Insert(wsAction);
            // The Id of the last row returned by QueryWsActions is taken as the Id of the row just
            // inserted.
            var id = OfflineDataController.QueryWsActions(connection).Last().Id;
            parameters.CurrentActionId = id;
            var comeOfflineData = new ComeOfflineData
            {
                Action = id,
                AppCodeField = wsLogin.AppCode,
                CompanyNumberField = wsLogin.CompanyNumber,
                DeviceIDField = wsLogin.DeviceID,
                DeviceNameField = wsLogin.DeviceName,
                InitialsField = wsLogin.Initials,
                PasswordHashField = wsLogin.PasswordHash,
                ActivityDateTimeField = act.ActivityDateTime,
                ActivityTimeZoneOffsetMinutesField = act.ActivityTimeZoneOffsetMinutes,
                ClientnumberField = act.Clientnumber,
                CommissionNumberField = act.CommissionNumber,
                GPSLatitudeField = act.GPSLatitude,
                GPSLongitudeField = act.GPSLongitude,
                LocationAccuracyField = act.LocationAccuracy,
                WorkCodeField = act.WorkCode,
                ZoneIDField = act.ZoneID,
                MissionIdField = act.MissionID ?? 0,
                _version = App.UserSettings.GetVersion()
            };
            connection.Insert(comeOfflineData);
            // PZEID is set from the come payload just stored, read back through the same
            // connection.
            parameters.PZEID = OfflineDataController.QueryLastComeOfflineData(connection);
        }

        /// <summary>
        /// Follows the same steps as SaveStartAction for a clock-out: a WSAction flagged isGo, then
        /// a GoOfflineData row linked by its Id. No mission id is stored and PZEID is left
        /// unchanged. Tracking is stored as false with an empty remark.
        /// </summary>
        public static void SaveStopAction(ActivityV2 act)
        {
            App.UserSettings.WriteProtocol("Offline: saving stop activity");
            var wsLogin = SessionObject.Instance.WSLogin;
            var parameters = Parameters.Instance;

            using var connection = new SQLiteConnection(App.DeviceSystem.GetDBPath());

            var wsAction = new WSAction { ActionDateTime = DateTime.Now, isGo = true };
            connection.Insert(wsAction);
            var id = OfflineDataController.QueryWsActions(connection).Last().Id;
            parameters.CurrentActionId = id;
            var goOfflineData = new GoOfflineData
            {
                Action = id,
                AppCodeField = wsLogin.AppCode,
                CompanyNumberField = wsLogin.CompanyNumber,
                DeviceIDField = wsLogin.DeviceID,
                DeviceNameField = wsLogin.DeviceName,
                InitialsField = wsLogin.Initials,
                PasswordHashField = wsLogin.PasswordHash,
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
                _tracking = false,
                _eventInfoRemark = string.Empty
            };
            connection.Insert(goOfflineData);
        }

        public static bool HasOfflineActions()
        {
            // Opens a fresh connection for each call. The result is true when any queued WSAction
            // exists, of any kind, even one whose payload row is missing.
            using var connection = new SQLiteConnection(App.DeviceSystem?.GetDBPath());

            return OfflineDataController.QueryWsActions(connection).Any();
        }

        public static List<BraleTec.Model.WSAction> GetOfflineActions()
        {
            using var connection = new SQLiteConnection(App.DeviceSystem?.GetDBPath());

            // ToList materialises the rows before the using declaration disposes the connection at
            // the end of the method.
            return OfflineDataController.QueryWsActions(connection).ToList();
        }

        /// <summary>
        /// Uploads the queue using the page controller's own completion handlers and a client built
        /// with GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).
        /// </summary>
        public static async Task UploadAllActionsAsync(PZEPageController startController)
        {
            await UploadAllActionsAsync(startController,
                startController.GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS),
                startController.StartCompleted,
                startController.StopCompleted,
                startController.Client_RemarkCompleted,
                startController.Client_ComeBDECompleted,
                startController.Client_GoBDECompleted);
        }

        /// <summary>
        /// Replays the queue one action at a time, awaiting each before the next, in the order
        /// QueryWsActions returns them. The completion callbacks let the caller update its own
        /// state from each service response.
        /// </summary>
        public static async Task UploadAllActionsAsync(PZEPageController startController, ServiceClient client,
            Action<ComeResponse> clientComeCompleted,
            Action<GoResponse> clientGoCompleted,
            Action<RemarkResponse> clientRemarkCompleted,
            Action<ComeBDEResponse> clientComeBdeCompleted,
            Action<GoBDEResponse> clientGoBdeCompleted)
        {
            using var db = new SQLiteConnection(App.DeviceSystem?.GetDBPath());

            try
            {
                // IsSendingOffline and IsLoading stay raised for the whole run. They are cleared
                // on each exit: the empty-queue return, normal completion and the catch block.
                Parameters.Instance.IsSendingOffline = true;
                Parameters.Instance.IsLoading = AppResource.Field_Loading;
                // The queue is read once into a list, so rows deleted by handlers during the loop
                // do not change what is iterated.
                var actions = OfflineDataController.QueryWsActions(db).ToList();


                if (!actions.Any())
                {
                    Parameters.Instance.IsSendingOffline = false;
                    Parameters.Instance.IsLoading = string.Empty;
                    return;
                }

                // Branches are tested in this order, so a row with several flags set is handled
                // only by the first match. A row with none of the five flags set is skipped and
                // stays queued.
                foreach (var action in actions)
                {
                    if (action.isCome)
                    {
                        await ProcessStartAction(client, clientComeCompleted, db, action);
                    }
                    else if (action.isGo)
                    {
                        await ProcessStopAction(client, clientGoCompleted, db, action);
                    }
                    else if (action.isRemark)
                    {
                        await ProcessRemarkAction(startController, client, clientRemarkCompleted, db, action);
                    }
                    else if (action.isComeBDE)
                    {
                        await ProcessComeBDEAction(client, clientComeBdeCompleted, db, action);
                    }
                    else if (action.isGoBDE)
                    {
                        await ProcessGoBDEAction(client, clientGoBdeCompleted, db, action);
                    }
                }

                // Runs only after every queued action has been attempted and only if no exception
                // escaped the loop.
                await Actions.UploadOfflineRecords();

                Parameters.Instance.IsSendingOffline = false;
                Parameters.Instance.IsLoading = string.Empty;
            }
            catch (Exception exc)
            {
                // An exception here abandons the remaining actions. Entries not yet deleted stay
                // in the database for the next run.
                App.UserSettings.WriteProtocol(exc);
                Parameters.Instance.IsSendingOffline = false;
                Parameters.Instance.IsLoading = string.Empty;
            }
        }

        /// <summary>
        /// Replays a queued GoBDE. If no payload row matches the action Id, it returns without
        /// deleting, so the WSAction stays queued. GPS, accuracy and MissionID are sent as 0; the
        /// other activity fields come from the stored payload.
        /// </summary>
        private static async Task ProcessGoBDEAction(ServiceClient client, Action<GoBDEResponse> clientGoBdeCompleted,
            SQLiteConnection db, WSAction action)
        {
            var offlineData = OfflineDataController.QueryGoBdeOfflineData(db, action.Id).FirstOrDefault();

            if (offlineData == null)
                return;

            // Records which action is in progress, e.g. an action saved at 08:15 gives "<that
            // timestamp>: GoBDE ".
            Parameters.Instance.TrackingDebug = $"{action.ActionDateTime}: GoBDE ";
            App.UserSettings.WriteProtocol("Attempt to come with tracking");
            var act = new ActivityV2
            {
                ActivityDateTime = offlineData.ActivityDateTimeField,
                ActivityTimeZoneOffsetMinutes = offlineData.ActivityTimeZoneOffsetMinutesField,
                ZoneID = offlineData.ZoneIDField,
                Clientnumber = offlineData.ClientnumberField,
                GPSLatitude = 0,
                GPSLongitude = 0,
                LocationAccuracy = 0,
                CommissionNumber = offlineData.CommissionNumberField,
                WorkCode = offlineData.WorkCodeField,
                Offline = true,
                MissionID = 0
            };
            Parameters.Instance.IsWSSending = true;

            // The delete sits inside the lambda after the service call and the callback. If either
            // throws, the delete is skipped and the entry remains queued.
            await WcfCallHelper.SafeCallWcfService(System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                async () =>
                {
                    var response = await client.GoBDEAsync(new GoBDERequest(SessionObject.Instance.WSLogin, act, "",
                        App.UserSettings.GetVersion()));
                    clientGoBdeCompleted(response);
                    OfflineDataController.DeleteGoBdeWsActions(action.Id);
                }, exception => { App.UserSettings.WriteProtocol(exception); });
        }

        /// <summary>
        /// Mirrors ProcessGoBDEAction for a ComeBDE entry. The request has no remark argument, and
        /// the entry is deleted only after a successful call and callback.
        /// </summary>
        private static async Task ProcessComeBDEAction(ServiceClient client,
            Action<ComeBDEResponse> Client_ComeBDECompleted,
            SQLiteConnection db, WSAction action)
        {
            var offlineData = OfflineDataController.QueryComeBdeOfflineData(db, action.Id).FirstOrDefault();

            if (offlineData == null)
                return;

            Parameters.Instance.TrackingDebug = $"{action.ActionDateTime}: ComeBDE ";
            App.UserSettings.WriteProtocol("Attempt to come with tracking");
            var act = new ActivityV2
            {
                ActivityDateTime = offlineData.ActivityDateTimeField,
                ActivityTimeZoneOffsetMinutes = offlineData.ActivityTimeZoneOffsetMinutesField,
                ZoneID = offlineData.ZoneIDField,
                Clientnumber = offlineData.ClientnumberField,
                GPSLatitude = 0,
                GPSLongitude = 0,
                LocationAccuracy = 0,
                CommissionNumber = offlineData.CommissionNumberField,
                WorkCode = offlineData.WorkCodeField,
                Offline = true,
                MissionID = 0
            };
            Parameters.Instance.IsWSSending = true;

            await WcfCallHelper.SafeCallWcfService(System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                async () =>
                {
                    var response = await client.ComeBDEAsync(new ComeBDERequest(SessionObject.Instance.WSLogin, act,
                        App.UserSettings.GetVersion()));
                    Client_ComeBDECompleted(response);
                    OfflineDataController.DeleteComeBdeWsActions(action.Id);
                }, exception => { App.UserSettings.WriteProtocol(exception); });
        }

        /// <summary>
        /// Sends only the first remark row stored for the action; if there is none, nothing is sent
        /// and the WSAction stays queued. The PZE and BDE ids are not stored with the remark. They
        /// are whatever LastSendedPZEID and LastSendedBDEID hold when this runs, so earlier uploads
        /// in the same pass decide which record the remark attaches to.
        /// </summary>
        private static async Task ProcessRemarkAction(PZEPageController pzeController, ServiceClient client,
            Action<RemarkResponse> Client_RemarkCompleted,
            SQLiteConnection db, WSAction action)
        {
            var remarkOfflineDataList = OfflineDataController.QueryRemarkOfflineData(db, action.Id).ToList();
            if (remarkOfflineDataList.Any())
            {
                Parameters.Instance.TrackingDebug = $"{action.ActionDateTime}: Remark ";

                var remark = remarkOfflineDataList.First();
                var eventInfoRemark = remark.EventInfoRemark;
                var PZEID = Parameters.Instance.LastSendedPZEID;
                var BDEID = Parameters.Instance.LastSendedBDEID;
                Parameters.Instance.OfflineRemarkID = remark.Id;

                // A PZEID of 0 switches the controller into BDE mode before the call.
                pzeController.BDE = PZEID == 0;

                Parameters.Instance.IsWSSending = true;

                await WcfCallHelper.SafeCallWcfService(System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                    async () =>
                    {
                        var response = await client.RemarkAsync(new RemarkRequest(SessionObject.Instance.WSLogin, PZEID,
                            BDEID,
                            eventInfoRemark, App.UserSettings.GetVersion()));
                        Client_RemarkCompleted(response);
                        OfflineDataController.DeleteRemarkWsActions(action.Id);
                    }, exception => { App.UserSettings.WriteProtocol(exception); });
            }
        }

        /// <summary>
        /// Replays a queued clock-out. ActivityDateTime comes from the WSAction's ActionDateTime,
        /// the DateTime.Now taken when it was saved. CommissionNumber and WorkCode are not copied
        /// into the request. RoleType is read from the role current at upload time, not at capture
        /// time.
        /// </summary>
        private static async Task ProcessStopAction(ServiceClient client, Action<GoResponse> StopCompleted,
            SQLiteConnection db, WSAction action)
        {
            var offlineData = OfflineDataController.QueryGoOfflineData(db, action.Id).FirstOrDefault();

            if (offlineData == null)
                return;

            Parameters.Instance.TrackingDebug = $"{action.ActionDateTime}: Go ";
            App.UserSettings.WriteProtocol("Attempt to come with tracking");
            var act = new ActivityV2
            {
                ActivityDateTime = action.ActionDateTime,
                ActivityTimeZoneOffsetMinutes = offlineData.ActivityTimeZoneOffsetMinutesField,
                ZoneID = offlineData.ZoneIDField,
                Clientnumber = offlineData.ClientnumberField,
                GPSLatitude = offlineData.GPSLatitudeField,
                GPSLongitude = offlineData.GPSLongitudeField,
                LocationAccuracy = 0,
                Offline = true,
                MissionID = 0,
                RoleType = Parameters.Instance.CurrentRole.RoleType
            };
            // With mission selection on, the mission id and address come from the stored key
            // values CurrentMissionId and CurrentMissionAddress. They replace the payload's
            // Clientnumber.
            if (Parameters.Instance.CurrentRole.UseMissionSelection)
            {
                act.MissionID = OfflineDataController.GetKeyInt32Value("CurrentMissionId");
                act.Clientnumber = OfflineDataController.GetKeyValue("CurrentMissionAddress");
            }
            Parameters.Instance.IsWSSending = true;

            await WcfCallHelper.SafeCallWcfService(System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                async () =>
                {
                    // The tracking argument is false and the remark argument is empty, matching
                    // what SaveStopAction stored.
                    var response = await client.GoAsync(new GoRequest(SessionObject.Instance.WSLogin, act,
                        false,
                        string.Empty,
                        App.UserSettings.GetVersion()));

                    StopCompleted(response);
                    OfflineDataController.DeleteGoWsActions(action.Id);
                }, exception => { App.UserSettings.WriteProtocol(exception); });
        }

        /// <summary>
        /// Replays a queued clock-in. It sends the stored MissionIdField unless the current role
        /// uses mission selection.
        /// </summary>
        private static async Task ProcessStartAction(ServiceClient client, Action<ComeResponse> StartCompleted,
            SQLiteConnection db, WSAction action)
        {
            var offlineData = OfflineDataController.QueryComeOfflineData(db, action.Id).FirstOrDefault();

            if (offlineData == null)
                return;

            var act = new ActivityV2
            {
                ActivityDateTime = action.ActionDateTime,
                ActivityTimeZoneOffsetMinutes = offlineData.ActivityTimeZoneOffsetMinutesField,
                ZoneID = offlineData.ZoneIDField,
                Clientnumber = offlineData.ClientnumberField,
                GPSLatitude = offlineData.GPSLatitudeField,
                GPSLongitude = offlineData.GPSLongitudeField,
                LocationAccuracy = 0,
                Offline = true,
                MissionID = offlineData.MissionIdField,
                RoleType = Parameters.Instance.CurrentRole.RoleType
            };
            // SetCurrentMission runs before the service call, so the current mission changes even
            // if the call then fails.
            if (Parameters.Instance.CurrentRole.UseMissionSelection)
            {
                act.MissionID = MissionController.Instance.NextMissionId;
                act.Clientnumber = MissionController.Instance.NextMissionAddress;
                MissionController.Instance.SetCurrentMission(act.MissionID, act.Clientnumber);
            }

            await WcfCallHelper.SafeCallWcfService(System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                async () =>
                {
                    // Unlike the other handlers, the come request also carries CurrentRoleId.
                    var response = await client.ComeAsync(new ComeRequest(SessionObject.Instance.WSLogin, act,
                        Parameters.Instance.CurrentRoleId, App.UserSettings.GetVersion()));
                    StartCompleted(response);
                    OfflineDataController.DeleteComeWsActions(action.Id);
                }, exception => { App.UserSettings.WriteProtocol(exception); });
        }
    }
}

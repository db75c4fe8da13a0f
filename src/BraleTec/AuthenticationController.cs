/*
 * Logs a user in against the WCF service and turns the server's answer into app-wide state. Login
 * keeps the credentials in fields, builds _session.WSLogin and sends LoginAsync through
 * WcfCallHelper.SafeCallWcfService, then hands the response to Client_LoginCompleted. That handler
 * runs on the main thread, saves the credentials and copies the user settings into the shared
 * Parameters, MissionObject and SessionObject singletons, stores an offline snapshot and leaves
 * the page. A refused login goes to ReConfirm (a prompt whose answer is sent back with
 * ReconfimationAsync) or to ErrorCodeError. If the service reports an unsupported action, a
 * CheckVersion call follows, and its result goes through Client_CheckVersionCompleted.
 */
using Acr.UserDialogs;
using ServiceReference1;
using BraleTec.Control;
using BraleTec.Helpers;
using BraleTec.Resources;
using BraleTec.Services;
using System.Globalization;
using System.ServiceModel;

namespace BraleTec
{
    /// <summary>
    /// Keeps the credentials given to Login in fields until Client_LoginCompleted saves them, so
    /// the completion handler relies on Login having run first on the same instance.
    /// </summary>
    public class AuthenticationController : ConnectionController
    {
        #region Fields

        /// <summary>
        /// The three singletons are shared with the rest of the app, so every value set here is
        /// visible to other screens as soon as it is assigned.
        /// </summary>
        private readonly Parameters _params;
        private readonly MissionObject _mission;
        private readonly SessionObject _session;
        /// <summary>
        /// Stays null when the controller was built for another page; Login uses that null to
        /// choose its branch.
        /// </summary>
        private readonly AuthenticationPage _aPage;

        /// <summary>
        /// Login sets _trueAppCode and _appCode to the same value: _trueAppCode is what gets saved
        /// to settings, and _appCode goes into WSLogin.
        /// </summary>
        private string _trueAppCode;
        private string _appCode;
        private string _companyNr;
        private string _initials;
        private string _password;

        /// <summary>
        /// When null or empty, both LoginRequest calls send the stored "Culture" setting instead,
        /// so setting this before Login overrides the saved language for that one request.
        /// </summary>
        public string Culture = null;

        #endregion

        #region Constructors

        /// <summary>
        /// ErrorHandler and MessageHandler are passed to the base constructor, which is what the
        /// base uses to report errors and messages.
        /// </summary>
        public AuthenticationController(Microsoft.Maui.Controls.Page page) : base(ErrorHandler, MessageHandler)
        {
            // The exact type is compared, so a page derived from AuthenticationPage would not
            // match and would leave _aPage null.
            if (page.GetType() == typeof(AuthenticationPage))
            {
                _aPage = (AuthenticationPage)page;
            }

            _params = Parameters.Instance;
            _mission = MissionObject.Instance;
            _session = SessionObject.Instance;

            // Gives "UseExpenses" a default of "0" only when it is missing or empty, so a saved
            // value is never overwritten here.
            if (string.IsNullOrEmpty(App.UserSettings.GetSettings("UseExpenses"))) App.UserSettings.SetSettings("UseExpenses", "0");
        }

        #endregion

        #region Events & Event-Handlers

        /// <summary>
        /// Handles the fallback CheckVersion response on the main thread, because it changes bound
        /// state such as IsLoading. A failed result is logged and then goes either to the reconfirm
        /// prompt or to the error dialog, chosen by its result code.
        /// </summary>
        private void Client_CheckVersionCompleted(CheckVersionResponse e)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (!_params.IsSendingOffline)
                    {
                        _params.IsLoading = string.Empty;
                    }

                    if (e.CheckVersionResult == ActionControllerResult.Success)
                    {                        
                        ErrorHandler.SendError(new Exception(AppResource.Error_Internal));
                    }
                    else if (e.CheckVersionResult != ActionControllerResult.Success)
                    {
                        // Caption, message and result code go to the protocol before any dialog
                        // opens, so the log keeps them even if the dialog throws.
                        App.UserSettings.WriteProtocol("CheckVersion failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine +
                            "Message: " + e._oMessage + ", ResultCode: " + e.CheckVersionResult);

                        // E_RECONFIRM means the server wants a typed confirmation; every other
                        // failing code is shown with its message type, caption and text.
                        if (e.CheckVersionResult == (int)SoapResultCodes.E_RECONFIRM)
                        {
                            ReConfirm(e._oMessage, e._oMessageCaption);
                        }
                        else
                        {
                            ErrorCodeError(e.CheckVersionResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                        }
                    }

                    _params.IsLoading = string.Empty;
                }
                catch (Exception x)
                {
                    App.UserSettings.WriteProtocol("CheckVersion failed. Exception: " + x.Message + Environment.NewLine + "InnerException: " + x.InnerException);
                    ErrorHandler.SendError(x);
                }
                finally
                {
                     _params.IsLoading = string.Empty;
                }
            });
        }

        /// <summary>
        /// Takes the login response and posts all of its handling to the main thread. The lambda is
        /// async and is passed as an Action, so the caller in Login does not wait for this work,
        /// and any exception is caught only by the try inside it.
        /// </summary>
        private void Client_LoginCompleted(LoginResponse e)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    App.UserSettings.WriteProtocol("Login Attempt executed");
                    // Login set IsWSSending to true just before the call; it is cleared here as
                    // soon as any response arrives.
                    _params.IsWSSending = false;

                    // The login counts as accepted if the result is Success, or if it is not but
                    // _oAccepted is set. In that second case the server's message is shown first
                    // and the login still goes on.
                    if (e.LoginResult == ActionControllerResult.Success || (e.LoginResult != ActionControllerResult.Success && e._oAccepted))
                    {
                        if (e.LoginResult != ActionControllerResult.Success)
                        {
                            if (e.LoginResult == (int)SoapResultCodes.E_RECONFIRM)
                            {
                                ReConfirm(e._oMessage, e._oMessageCaption);
                            }
                            else
                            {
                                ErrorCodeError(e.LoginResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            }
                        }

                        _session.FirstStart = false;

                        // The list of supported languages is fixed here on every accepted login,
                        // not taken from the response.
                        App.UserSettings.SetSettings("SupportedLanguages", "EN,DE,IT,PT,FR,CS,SK,HR,SQ,SR,TR,ES");

                        // The credentials are saved only after acceptance; the next Login compares
                        // its inputs with these values to decide whether to reset the role.
                        App.UserSettings.SetSettings("AppCode", _trueAppCode);
                        App.UserSettings.SetSettings("CompanyNr", _companyNr);
                        App.UserSettings.SetSettings("Initials", _initials);
                        App.UserSettings.SetSettings("Password", _password);

                        _params.Roles = e._oRoles;
                        _params.CurrentRoleId = e._oRoleID;
                        // Looks up the role name by ID in the returned list; when no role has that
                        // ID, FirstOrDefault gives null.
                        _params.CurrentRoleName= _params.Roles.Where(r=>r.ID== e._oRoleID).Select(r=>r.Name).FirstOrDefault();

                        if (e._oUserSettings.ErlaubenDropdowns && e._oUserSettings.AllowScanner)
                        {
                            e._oUserSettings.ErlaubenDropdowns = false;
                        }

                        if (e._oUserSettings.ErlaubenDropdowns)
                        {
                            // In dropdown mode the missions come from the service. An empty
                            // controller gets the no-missions text; otherwise today is selected
                            // and the HTML of NextMissionId is fetched.
                            await MissionsService.InitMissionController(GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS), MissionController.Instance);

                            if (MissionController.Instance.IsEmpty)
                            {
                                _mission.NextMission = HtmlMessageService.GetNoMissionsScheduledMessage();
                            }
                            else
                            {
                                MissionController.Instance.SelectToday();

                                var todaysMission = await MissionsService.GetNextMissionHtml(GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS), MissionController.Instance.NextMissionId);
                                _mission.NextMission = HtmlMessageService.CreateNextMissionHtml(todaysMission);
                            }
                        }
                        else if (e._oUserSettings.AllowScanner)
                        {
                            // In scanner mode a null or empty next mission from the server shows
                            // the no-missions message.
                            _mission.NextMission = string.IsNullOrEmpty(e._oNextMission)
                                ? HtmlMessageService.GetNoMissionsScheduledMessage()
                                : HtmlMessageService.CreateNextMissionHtml(e._oNextMission);
                        }
                        else
                        {
                            // Here the server's next-mission text goes to CreateNextMissionHtml as
                            // it is.
                            _mission.NextMission = HtmlMessageService.CreateNextMissionHtml(e._oNextMission);
                        }

                        // Shows the connecting text while the rest of the handler runs; the
                        // finally block clears it again.
                        _params.IsLoading = AppResource.Text_ConnectingToServer;
                        _params.AdditionsAllowed = e._oUserSettings.AllowNotes;
                        _params.AnalysesAllowed = e._oUserSettings.AllowClosedVisitsPreview;
                        _params.TrackingIntervall = e._oUserSettings.GPSTrackingIntervall;
                        _params.ScannerEnabled = e._oUserSettings.AllowScanner;
                        _params.AllowBdePlannedDropdown = e._oUserSettings.ErlaubenDropdowns;
                        _params.Annotation = e._oUserSettings.Annotation;
                        _params.BDEAllowed = e._oUserSettings.AllowBDE;
                        _params.BDETimeEditAllowed = e._oUserSettings.AllowBDETimeEdit;
                        _params.Commissions = e._commissions;
                        _params.Works = e._works;
                        _params.MaxPictureCount = e._oUserSettings.MaxPictureCount;

                        // AbsenceReasons is never null after a login, because it becomes an empty
                        // list when the server sends none.
                        if (e._oAbsenceReasons != null)
                        {
                            _params.AbsenceReasons = e._oAbsenceReasons.ToList();
                        }
                        else
                        {
                            _params.AbsenceReasons = new List<AbsenceReason>();
                        }

                        // When Evaluations is null, EvaluationList keeps whatever value it already
                        // had.
                        if (e._oUserSettings.Evaluations != null)
                        {
                            _params.EvaluationList = e._oUserSettings.Evaluations.ToList();
                        }

                        _params.BDEActive = Parameters.ActiveState.Start;
                        var isBDEOpen = 0;

                        _params.GPSActive = e._oUserSettings.GPSActive;

                        // The permission requests run in a separate async lambda that nobody
                        // awaits, so the login goes on while the prompts are still open. Location
                        // is asked for only when GPS is active and not yet granted; Android always
                        // asks for notification permission.
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            if (_params.GPSActive)
                            {
                                if (!await PermissionsService.LocationGranted())
                                {
                                    await PermissionsService.RequestLocationPermission();
                                }
                            }

                            if (System.OperatingSystem.IsAndroid())
                            {
                                await PermissionsService.RequestPostNotifications();
                            }
                        });                        

                        _params.GPSMinAccuracy = e._oUserSettings.GPSMinAccuracy;
                        _params.ExpensesAllowed = await Services.ExpensesService.ExpensesAllowed();
                        _params.PZEID = e._oPZEID;
                        // IDs that come from the server are marked online, unlike IDs created
                        // while offline.
                        _params.IsPZEIDOffline = false;
                        _params.BDEID = e._oBDEID;
                        _params.IsBDEIDOffline = false;

                        _mission.StartCode = e._oClientNumber;
                        _params.LoggedIn = true;

                        if (e._oOpenBDEInfo != null)
                        {
                            _params.BDELastCommissionNumber = e._oOpenBDEInfo.CommissionNumber;
                            _params.BDELastWorkCode = e._oOpenBDEInfo.WorkCode;
                            _params.BDEActive = Parameters.ActiveState.Ende;
                            isBDEOpen = 1;
                            _params.IsOpenBDE = true;
                        }

                        // Saves a snapshot of the parameters for offline use. It must come after
                        // the settings and the open-BDE values above are set, and its arguments
                        // are matched by position, so their order has to follow the method's
                        // signature.
                        OfflineDataController.SaveParamsOfflineData(_params.Active, isBDEOpen,_params.Mode,
                            _params.AdditionsAllowed, _params.AnalysesAllowed, _params.TrackingIntervall,
                            _params.ScannerEnabled, _params.Annotation, _params.IsOpenBDE, _params.BDEAllowed,
                            _params.BDETimeEditAllowed, _params.BDELastWorkCode, _params.BDELastCommissionNumber,
                            _params.MaxPictureCount, _params.PZEID, _params.BDEID, _params.IsPZEIDOffline,
                            _params.IsBDEIDOffline, _params.LastSendedPZEID, _params.LastSendedBDEID, _params.GPSActive,
                            _params.AllowBdePlannedDropdown, _params.CurrentRoleId);

                        App.UserSettings.WriteProtocol($"Login Completed. AdditionsAllowed: {_params.AdditionsAllowed}, " +
                            $"AnalysesAllowed: {_params.AnalysesAllowed}, " +
                            $"TrackingIntervall: {_params.TrackingIntervall}, " +
                            $"ScannerEnabled: {_params.ScannerEnabled}, " +
                            $"Annotation: {_params.Annotation}, " +
                            $"BDEAllowed: {_params.BDEAllowed}, " +
                            $"BDETimeEditAllowed: {_params.BDETimeEditAllowed}, " +
                            $"GPSActiv: {_params.GPSActive}, " +
                            $"Dropdown enabled: {_params.AllowBdePlannedDropdown}");

                        // The server's language replaces the stored culture when they differ, and
                        // AppResource.Culture is changed so later resource strings use it. An
                        // unknown or null culture name makes CultureInfo throw, and the catch
                        // below handles it after LoggedIn has already been set.
                        if (App.UserSettings.GetSettings("Culture") != e._oUserSettings.Language)
                        {
                            App.UserSettings.SetSettings("Culture", e._oUserSettings.Language);
                            AppResource.Culture = new CultureInfo(App.UserSettings.GetSettings("Culture"));
                        }

                        // Open customer info brings back an active visit: address, optional go
                        // time as "HH:mm", GPS target, tolerance and alarm delay.
                        if (e._oOpenCustomerInfo != null)
                        {
                            _mission.GenAdress = e._oOpenCustomerInfo.GenAdress;

                            if (e._oOpenCustomerInfo.GoTime.HasValue)
                            {
                                _mission.GoTime = e._oOpenCustomerInfo.GoTime.Value.ToString("HH:mm");
                            }

                            _mission.GPSLatitude = e._oOpenCustomerInfo.GPSLatitude;
                            _mission.GPSLongitude = e._oOpenCustomerInfo.GPSLongitude;
                            _mission.GPSPositionTolerance = e._oOpenCustomerInfo.GPSPositionTolerance;
                            _mission.MinutesUntilAlarm = e._oOpenCustomerInfo.MinutesUntilAlarm;

                            _params.Active = true;

                            // An alarm is set only when MinutesUntilAlarm is positive; Android
                            // uses the synchronous StartAlarm and other platforms await
                            // StartAlarmAsync.
                            if (_mission.MinutesUntilAlarm > 0)
                            {
                                if (System.OperatingSystem.IsAndroid())
                                {
                                    App.DeviceSystem?.StartAlarm(_mission.MinutesUntilAlarm, AppResource.Text_MinutesUntilAlarmMessage);
                                }
                                else
                                {
                                    await App.DeviceSystem?.StartAlarmAsync(_mission.MinutesUntilAlarm, AppResource.Text_MinutesUntilAlarmMessage);
                                }
                            }
                        }
                        else
                        {
                            _params.Active = false;
                        }

                        // _oAtWork sets Active to true even when no open customer info was sent.
                        if (e._oAtWork)
                        {
                            _params.Active = true;
                        }

                        // The page goes back to the root only when it does not need a login on
                        // disappearing; otherwise it stays and only the flag is reset.
                        if (_aPage != null && !_aPage.NeedLoginWhenDisappearing)
                        {
                            await _aPage.Navigation.PopToRootAsync();
                        }
                        else if (_aPage != null)
                        {
                            // The login asked for when the page was left is done.
                            _aPage.NeedLoginWhenDisappearing = false;
                        }
                    }
                    else
                    {
                        // A refused login is logged, LoggedIn is set to false, and the server's
                        // message is shown either as a reconfirm prompt or as an error dialog.
                        if (e.LoginResult != ActionControllerResult.Success)
                        {
                            App.UserSettings.WriteProtocol("Login failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine +
                            "Message: " + e._oMessage + ", ResultCode: " + e.LoginResult);

                            _params.LoggedIn = false;

                            if (e.LoginResult == (int)SoapResultCodes.E_RECONFIRM)
                            {
                                ReConfirm(e._oMessage, e._oMessageCaption);
                            }
                            else
                            {
                                ErrorCodeError(e.LoginResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                            }
                        }
                        else
                        {
                            MessageHandler.SendMessage(AppResource.Error_Internal);
                        }
                    }

                    _params.IsLoading = string.Empty;
                }
                catch (Exception x)
                {
                    // The exception is logged first, and then its inner exception decides what
                    // happens next.
                    App.UserSettings.WriteProtocol("Login failed. Exception: " + x.Message + Environment.NewLine + "InnerException: " + x.InnerException);

                    // An ActionNotSupportedException leads to a CheckVersion call with the same
                    // WSLogin and the app version, and its response goes through
                    // Client_CheckVersionCompleted.
                    if (x.InnerException is System.ServiceModel.ActionNotSupportedException)
                    {
                        _params.IsLoading = AppResource.Text_ConnectingToServer;

                        await WcfCallHelper.SafeCallWcfService(
                            System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                            async () =>
                            {
                                var resultCheck = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).CheckVersionAsync(new CheckVersionRequest(_session.WSLogin, App.UserSettings.GetVersion()));
                                Client_CheckVersionCompleted(resultCheck);
                            },
                            ErrorHandler.SendError);
                    }
                    else if (x.InnerException is System.Net.WebException || x.InnerException is System.ServiceModel.EndpointNotFoundException)
                    {
                        _params.InternetWorking = false;

                        if (!_params.IsSendingOffline)
                        {
                            _params.IsLoading = string.Empty;
                        }

                        ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
                    }
                    else
                    {
                        ErrorHandler.SendError(x);
                    }

                    _params.IsLoading = string.Empty;
                }
                finally
                {
                    _params.IsLoading = string.Empty;
                }
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Saves the credentials, builds WSLogin and, when allowed, sends the login request; the
        /// response is handled in Client_LoginCompleted. The password argument goes into
        /// PasswordHash unchanged, so whatever the caller passes is what the server receives.
        /// </summary>
        public async Task Login(string appCode, string companyNr, string initials, string password)
        {
            try
            {
                // Only on Android is the connecting text set before the request.
                if (OperatingSystem.IsAndroid())
                {
                    _params.IsLoading = AppResource.Text_ConnectingToServer;
                }
               
                _params.Mode = (int)CallingMode.Default;
                _appCode = appCode;
                _trueAppCode = appCode;
                _companyNr = companyNr;
                _initials = initials;
                _password = password;

                try
                {
                    // If any stored credential differs from the new one, the role is reset, so the
                    // request carries role 0 instead of the last user's role. Errors while reading
                    // the settings are only logged.
                    if (App.UserSettings.GetSettings("AppCode") != _trueAppCode ||
                        App.UserSettings.GetSettings("CompanyNr") != _companyNr ||
                        App.UserSettings.GetSettings("Initials") != _initials ||
                        App.UserSettings.GetSettings("Password") != _password)
                    {
                        _params.CurrentRoleId = 0;
                        _params.CurrentRoleName = "";
                    }
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol(ex);
                }

                // DeviceName joins the device name and the build with ":"; for example, a device
                // "Tab1" with build "B7" gives "Tab1:B7". With no DeviceSystem, the name part is
                // empty.
                _session.WSLogin = new Login
                {                    
                    AppCode = _appCode,
                    CompanyNumber = _companyNr,
                    Initials = _initials,
                    PasswordHash = _password,
                    DeviceID = App.DeviceSystem?.GetDeviceID(),
                    DeviceName = App.DeviceSystem?.GetDeviceName() + ":" + App.UserSettings.GetVersionBuild(),
                    AppVersion = App.UserSettings.GetVersionBuild()
                };

                if (_aPage != null)
                {
                    // From the page, the request is sent only when StartMode equals Default or
                    // DirectLogin. Any other mode saves the credentials, sets LoggedIn to false
                    // and shows a mode-change warning without contacting the server.
                    if (_aPage.StartMode == _params.Mode || _aPage.StartMode == (int)CallingMode.DirectLogin)
                    {                       
                        // In this branch the connectivity result is only stored; the request is
                        // sent either way.
                        _params.InternetWorking = App.ConnectivityChecker.CheckInternetConnection();

                        App.UserSettings.WriteProtocol("Attempt Login from Authentication Page. AppCode: " + _appCode + ", CompanyNr: " + _companyNr +
                            ", Initials: " + _initials + ", Adress: " + GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).Endpoint.Address);
                        _params.IsWSSending = true;

                        // SafeCallWcfService runs the call and sends failures to
                        // ErrorHandler.SendError; the response is passed on to
                        // Client_LoginCompleted.
                        await WcfCallHelper.SafeCallWcfService(
                            System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                            async () =>
                            {            
                                var result = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).LoginAsync(new LoginRequest(_session.WSLogin, App.UserSettings.GetVersion(), string.IsNullOrEmpty(Culture) ? App.UserSettings.GetSettings("Culture") : Culture, _params.CurrentRoleId));
                                Client_LoginCompleted(result);
                            },
                            ErrorHandler.SendError);
                    }
                    else
                    {
                        App.UserSettings.SetSettings("AppCode", _trueAppCode);
                        App.UserSettings.SetSettings("CompanyNr", _companyNr);
                        App.UserSettings.SetSettings("Initials", _initials);
                        App.UserSettings.SetSettings("Password", _password);

                        if (!_params.IsSendingOffline)
                        {
                            _params.IsLoading = string.Empty;
                        }

                        _params.LoggedIn = false;

                        App.Notifier.Notify(AppResource.Field_Warning, AppResource.Text_ModeChange, (int)NotificationType.Warning, true, false);
                    }
                }
                else
                {                    
                    App.UserSettings.WriteProtocol("Attempt Login from other than Authentication Page. AppCode: " + _appCode + ", CompanyNr: " + _companyNr +
                        ", Initials: " + _initials + ", Adress: " + GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).Endpoint.Address);

                    // Without the page, connectivity is checked first; with no connection only the
                    // internet error is shown, and no request is made.
                    if (App.ConnectivityChecker.CheckInternetConnection())
                    {                
                        _params.IsWSSending = true;

                        await WcfCallHelper.SafeCallWcfService
                            (
                                System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                                async () =>
                                {
                                    var result = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).LoginAsync(new LoginRequest(_session.WSLogin, App.UserSettings.GetVersion(), string.IsNullOrEmpty(Culture) ? App.UserSettings.GetSettings("Culture") : Culture, _params.CurrentRoleId));
                                    Client_LoginCompleted(result);
                                },
                                ErrorHandler.SendError
                            );
                    }
                    else
                    {
                        ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that gets this far is reported on the main thread, and then
                // ResetAppData removes offline data and all settings, including the saved
                // credentials.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ErrorHandler.SendError(ex);
                });

                ResetAppData();
            }
            finally
            {                
                // Clearing IsLoading is posted to the main thread because the property is bound to
                // the UI.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _params.IsLoading = string.Empty;
                });
            }
        }

        /// <summary>
        /// Removes offline data, user parameters and every setting, in that order. An exception in
        /// one step is logged and the later steps are skipped.
        /// </summary>
        public void ResetAppData()
        {
            try
            {
                OfflineDataController.ResetOfflineData();
                OfflineDataController.ResetUserParams();
                App.UserSettings.ClearSettings();
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol(ex);
            }
        }

        /// <summary>
        /// Returns string.Empty if any input is null or empty; otherwise App.Encryptor gets all
        /// four values, so the result depends on the app code, company number and initials as well
        /// as on the password.
        /// </summary>
        public string EncryptPassword(string password, string appCode, string companyNumber, string initials)
        {
            if (string.IsNullOrEmpty(password) ||
                string.IsNullOrEmpty(appCode) ||
                string.IsNullOrEmpty(companyNumber) ||
                string.IsNullOrEmpty(initials))
            {
                return string.Empty;
            }

            return App.Encryptor.Encrypt(password, appCode, companyNumber, initials);
        }

        // promptText not null or empty
        private async Task<string> OpenPrompt(PromptConfig pConf)
        {
            try
            {
                // An empty or null answer calls OpenPrompt again with the same config, so the
                // prompt repeats until text is entered. If an exception happens, string.Empty is
                // returned.
                var promptText = (await UserDialogs.Instance.PromptAsync(pConf)).Text;

                if (string.IsNullOrEmpty(promptText))
                {
                    promptText = await OpenPrompt(pConf);
                }

                return promptText;
            }
            catch (Exception x)
            {
                App.UserSettings.WriteProtocol("PromptAsync 3");
                App.UserSettings.WriteProtocol(x);
                
                return string.Empty;
            }
        }

        /// <summary>
        /// Asks the user for a confirmation text in a prompt that cannot be cancelled and sends it
        /// with the current WSLogin and app version through ReconfimationAsync. The method is async
        /// void, so callers such as the completion handlers go on without waiting for the prompt or
        /// the call.
        /// </summary>
        public async void ReConfirm(string message, string title)
        {
            var pConfig = new PromptConfig
            {
                InputType = InputType.Default,
                IsCancellable = false,
                Message = message,
                OkText = "OK",
                Title = title
            };

            var reMessage = await OpenPrompt(pConfig);
            // The connecting text is set only after the prompt closes, so it is not shown while
            // the user is typing.
            _params.IsLoading = AppResource.Text_ConnectingToServer;

            await WcfCallHelper.SafeCallWcfService(
                System.Reflection.MethodBase.GetCurrentMethod()?.Name,
                async () =>
                {
                    // The response of the reconfirmation call is not read; only its failure
                    // reaches ErrorHandler.SendError through SafeCallWcfService.
                    await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).ReconfimationAsync(new ReconfimationRequest(_session.WSLogin, reMessage, App.UserSettings.GetVersion()));
                },
                ErrorHandler.SendError);
        }

        #endregion
    }
}

/*
 * Builds the settings and login screen, with entries for app code, company number, initials and
 * password, a hidden GPS refresh interval, a language picker, an Android-only ringtone button, and
 * debug and test controls that a double tap on the version label reveals. Values are read from and
 * written to App.UserSettings, while the Parameters singleton's Active, LoggedIn, DebugMode and
 * TestMode flags decide which controls start enabled or visible. AuthenticationController runs the
 * login in two cases: from the toolbar command with the typed credentials, or in OnDisappearing
 * with the stored settings after a language change made while logged in. The picker handler is
 * attached last in the constructor, and the ringtone event is attached in OnAppearing and removed
 * in OnDisappearing.
 */
using Prism.Commands;
using BraleTec;
using BraleTec.Resources;
using BraleTec.Control;
using BraleTec.Services;
using System.Globalization;

namespace BraleTec
{
    public class AuthenticationPage : DefaultView
    {
        private readonly Label _lblVersion;
        private readonly Label _lblAppCode;
        private readonly Label _lblCompanyNr;
        private readonly Label _lblInitials;
        private readonly Label _lblPassword;
        private readonly Label _lblGpsRefreshDuration;
        private readonly Label _lblLangPicker;
        private readonly Button _btnChangeRingtoneName;
        private readonly Button _btnResetOfflineData;
        private readonly Button _btnShareProtokoll;
        private readonly Label _lblOpenProtocoll;
        private readonly Entry _txtAppCode;
        private readonly Entry _txtCompanyNr;
        private readonly Entry _txtInitials;
        private readonly Entry _txtPassword;
        private readonly Entry _txtGpsRefreshDuration;
        private readonly Button _btnOpenProtocoll;
        private readonly Label _lblDebugMode;
        private readonly Switch _swDebugMode;
        private readonly Label _lblTestMode;
        private readonly Switch _swTestMode;
        private readonly Entry _txtTestUri;
        private readonly Button _btnTestSave;
        /// <summary>
        /// Public so other code can read the current selection; its items are the display names
        /// from Languages, in dictionary insertion order.
        /// </summary>
        public Picker LangPicker;
        private readonly ToolbarItem _loginItem;
        private readonly AuthenticationController _authController;
        /// <summary>
        /// Reference to Parameters.Instance, set to null by the reset button, after which the debug
        /// and test toggles and ShowDebugComponents return early and the language handler takes its
        /// not-logged-in branch.
        /// </summary>
        private Parameters _params;
        /// <summary>
        /// Maps two-letter culture codes to localized language names; the language handler maps a
        /// picked name back to its code through this map.
        /// </summary>
        public Dictionary<string, string> Languages;
        /// <summary>
        /// CallingMode value fixed once in the constructor from the app code text; later edits to
        /// the field do not change it.
        /// </summary>
        public int StartMode;
        /// <summary>
        /// Set by a language change while logged in and read by OnDisappearing to run a login with
        /// the stored settings.
        /// </summary>
        public bool NeedLoginWhenDisappearing;

        /// <summary>
        /// Shown in the password entry when a password is already stored, so the stored value is
        /// not displayed and ExecuteLoginCommand can tell that the user left it unchanged.
        /// </summary>
        private const string FakePassword = "{**}";
        /// <summary>
        /// Backing field for the lazily created LoginCommand.
        /// </summary>
        private DelegateCommand _loginCommand;

        public AuthenticationPage() : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
        {
            Title = AppResource.Field_Settings;
            // The controller receives the page itself, and both login paths go through it.
            _authController = new AuthenticationController(this);
            _params = Parameters.Instance;

            //Languages
            Languages = new Dictionary<string, string>
            {
                {"DE", AppResource.Field_German},
                {"EN", AppResource.Field_English},
                {"FR", AppResource.Field_French},
                {"IT", AppResource.Field_Italian},
                {"PT", AppResource.Field_Portuguese},
                {"CS", AppResource.Field_Czech},
                {"SK", AppResource.Field_Slovak},
                {"HR", AppResource.Field_Croatian},
                {"SQ", AppResource.Field_Albanian},
                {"SR", AppResource.Field_Serbian},
                {"TR", AppResource.Field_Turkish},
                {"ES", AppResource.Field_Spanish}
            };

            // Falls back to the "EN" code when no culture is stored, so the picker lookup below
            // and later CultureInfo creation have a value.
            if (string.IsNullOrEmpty(App.UserSettings.GetSettings("Culture")))
            {
                App.UserSettings.SetSettings("Culture", "EN");
            }

            //Components
            _lblVersion = new Label
            {
                Text = "Version " + App.UserSettings.GetVersionBuild(),
                TextColor = FontColor,
                VerticalOptions = LayoutOptions.End,
                GestureRecognizers =
                      {
                          new TapGestureRecognizer()
                          {
                              // A double tap on the version label reveals the debug and test
                              // controls through ShowDebugComponents.
                              NumberOfTapsRequired = 2,
                              Command = new Command(ShowDebugComponents)
                          }
                      }
            };

            _lblAppCode = new Label
            {
                Text = AppResource.Field_AppCode,
                TextColor = FontColor
            };

            _lblCompanyNr = new Label
            {
                Text = AppResource.Field_CompanyNr,
                TextColor = FontColor
            };

            _lblInitials = new Label
            {
                Text = AppResource.Field_Initials,
                TextColor = FontColor
            };

            _lblPassword = new Label
            {
                Text = AppResource.Field_Password,
                TextColor = FontColor
            };

            _lblGpsRefreshDuration = new Label
            {
                Text = AppResource.Field_GPSRefreshDuration,
                TextColor = FontColor,
                IsVisible = false
            };

            _lblLangPicker = new Label
            {
                Text = AppResource.Field_Language,
                TextColor = FontColor
            };

            _txtAppCode = new Entry
            {
                ClassId = "txtAppCode",
                Placeholder = AppResource.Field_AppCode,
                Text = App.UserSettings.GetSettings("AppCode"),
                IsEnabled = !_params.Active,
                TextColor = Colors.White
            };

            _txtAppCode.TextChanged += AuthField_TextChanged;

            _txtCompanyNr = new Entry
            {
                ClassId = "txtCompanyNr",
                Placeholder = AppResource.Field_CompanyNr,
                Text = App.UserSettings.GetSettings("CompanyNr"),
                IsEnabled = !_params.Active,
                TextColor = Colors.White
            };

            _txtCompanyNr.TextChanged += AuthField_TextChanged;

            // Initials stay editable unless the user is both logged in and active, whereas app
            // code, company number and GPS duration lock whenever Parameters.Active is true.
            _txtInitials = new Entry
            {
                ClassId = "txtInitials",
                Keyboard = Keyboard.Default,
                Placeholder = AppResource.Field_Initials,
                Text = App.UserSettings.GetSettings("Initials"),
                IsEnabled = !(_params.LoggedIn && _params.Active),
                TextColor = Colors.White
            };

            _txtInitials.TextChanged += AuthField_TextChanged;

            // Left empty here and filled with FakePassword in OnAppearing when a password is
            // stored.
            _txtPassword = new Entry
            {
                ClassId = "txtPassword",
                Placeholder = AppResource.Field_Password,
                IsPassword = true,
                TextColor = Colors.White
            };

            _txtPassword.TextChanged += AuthField_TextChanged;

            // Hidden and without text color, but its TextChanged handler still sanitizes and
            // stores whatever value it receives.
            _txtGpsRefreshDuration = new Entry
            {
                ClassId = "txtGPSRefreshDuration",
                Keyboard = Keyboard.Numeric,
                IsVisible = false,
                Placeholder = "15",
                Text = App.UserSettings.GetSettings("GPSRefreshDuration"),
                IsEnabled = !_params.Active
            };

            _txtGpsRefreshDuration.TextChanged += AuthField_TextChanged;

            //Picker
            LangPicker = new Picker
            {
                Title = AppResource.Field_Language,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = true
            };

            foreach (var language in Languages.Values)
            {
                LangPicker.Items.Add(language);
            }

            // Selects the stored culture's name, or English when the stored code is not one of the
            // twelve keys. This runs before the SelectedIndexChanged handler is attached, so the
            // initial selection neither saves the setting nor triggers a login.
            if (Languages.ContainsKey(App.UserSettings.GetSettings("Culture")))
            {
                LangPicker.SelectedIndex = LangPicker.Items.IndexOf(Languages[App.UserSettings.GetSettings("Culture")]);
            }
            else if (Languages.ContainsKey("EN"))
            {
                LangPicker.SelectedIndex = LangPicker.Items.IndexOf(Languages["EN"]);
            }

            //Toolbar
            _loginItem = new ToolbarItem
            {
                Text = AppResource.Field_Login
            };
            // Reading LoginCommand here creates the command during construction.
            _loginItem.Command = LoginCommand;

            // The login toolbar item appears unless the user is both logged in and active, so an
            // inactive but logged-in user can still log in again.
            if (!_params.LoggedIn || !_params.Active)
            {
                ToolbarItems.Add(_loginItem);
            }

            //Labels for Buttons
            var lblSelectRingtone = new Label
            {
                Text = AppResource.Field_SelectRingtone,
                IsVisible = DeviceInfo.Platform == DevicePlatform.Android,
                TextColor = FontColor
            };

            // Visible only on Android; its Clicked handler is wired further down.
            _btnChangeRingtoneName = new Button
            {
                BackgroundColor = Colors.Gray,
                IsVisible = DeviceInfo.Platform == DevicePlatform.Android,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(SetRingtone)
                    }
                }
            };

            _btnResetOfflineData = new Button
            {
                IsVisible = true,
                Text = "Reset App",
                WidthRequest = 100,
                FontSize = 9,
                HorizontalOptions = LayoutOptions.End
            };

            // On Android the bottom margin is 50; on other platforms all sides are 5. The share
            // button below uses the same rule.
            if (OperatingSystem.IsAndroid())
            {
                _btnResetOfflineData.Margin = new Thickness(5, 5, 5, 50);
            }
            else
            {
                _btnResetOfflineData.Margin = new Thickness(5);
            }

            _btnShareProtokoll = new Button
            {
                IsVisible = true,
                Text = "Share Log",
                WidthRequest = 100,
                FontSize = 9,
                Margin = new Thickness(5, 5, 5, 50),
                HorizontalOptions = LayoutOptions.Start,
            };

            if (OperatingSystem.IsAndroid())
            {
                _btnShareProtokoll.Margin = new Thickness(5, 5, 5, 50);
            }
            else
            {
                _btnShareProtokoll.Margin = new Thickness(5);
            }

            // Shows "..." until a ringtone name has been stored.
            var ringName = "...";
            if (!string.IsNullOrEmpty(App.UserSettings.GetSettings("RingtoneName")))
            {
                ringName = App.UserSettings.GetSettings("RingtoneName");
            }

            _btnChangeRingtoneName.Text = ringName;
            _btnChangeRingtoneName.Clicked += BtnChangeRingtoneNameClicked;
            _btnResetOfflineData.Clicked += BtnResetOfflineDataClicked;
            _btnShareProtokoll.Clicked += BtnShareProtokollClicked;


            //Controller
            _lblDebugMode = new Label
            {
                Text = "Debug Mode",
                IsVisible = _params.DebugMode,
                TextColor = FontColor
            };

            // Debug label, switch and protocol controls start visible only when debug mode is
            // already on; otherwise they appear only through the double tap.
            _swDebugMode = new Switch
            {
                IsVisible = _params.DebugMode,
                IsToggled = _params.DebugMode
            };
            _swDebugMode.Toggled += swDebugMode_Toggled;

            // Always hidden at first, even when test mode is on, until ShowDebugComponents makes
            // it visible.
            _lblTestMode = new Label
            {
                Text = "Test Mode",
                IsVisible = false,
                TextColor = FontColor,
                VerticalOptions = LayoutOptions.Center
            };

            _swTestMode = new Switch
            {
                IsVisible = _params.TestMode,
                IsToggled = _params.TestMode,
                VerticalOptions = LayoutOptions.Center
            };
            _swTestMode.Toggled += swTestMode_Toggled;

            // Starts disabled and shows the current service URI; only the test mode switch or
            // ShowDebugComponents enables it.
            _txtTestUri = new Entry
            {
                IsVisible = _params.TestMode,
                IsEnabled = false,
                Text = Parameters.Instance.WebServiceUri,
                MinimumWidthRequest = 200,
                Margin = new Thickness(5)
            };

            _btnTestSave = new Button
            {
                BackgroundColor = Colors.Gray,
                IsVisible = _params.TestMode,
                Text = "Save",
                IsEnabled = false,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(SetUri)
                    }
                }
            };

            //Protocol Controller (Log)
            _lblOpenProtocoll = new Label
            {
                Text = "Protokol",
                IsVisible = _params.DebugMode,
                TextColor = FontColor
            };

            _btnOpenProtocoll = new Button
            {
                IsVisible = _params.DebugMode,
                TextColor = FontColor,
                BackgroundColor = Colors.Gray,
                Opacity = 50,
                Text = "Öffnen das Protokoll"
            };
            _btnOpenProtocoll.Clicked += BtnOpenProtocollClicked;

            // Row 0 takes the remaining height for the main fields, rows 1 and 2 size to the test
            // controls and to the share and reset buttons.
            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Star },
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                }
            };

            var mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    _lblAppCode, _txtAppCode,
                    _lblCompanyNr, _txtCompanyNr,
                    _lblInitials, _txtInitials,
                    _lblPassword, _txtPassword,
                    _lblGpsRefreshDuration, _txtGpsRefreshDuration,
                    _lblLangPicker, LangPicker,
                    lblSelectRingtone, _btnChangeRingtoneName,
                    _lblVersion,
                    _lblOpenProtocoll,_btnOpenProtocoll,
                    _lblDebugMode,_swDebugMode,
                }
            };
            mainGrid.Children.Add(mainStack);
            mainGrid.SetRow(mainStack, 0);

            var testStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            _lblTestMode, _swTestMode
                        }
                    },
                    new StackLayout
                    {
                        Orientation= StackOrientation.Horizontal,
                        Children =
                        {
                            _txtTestUri, _btnTestSave
                        }
                    }
                }
            };
            mainGrid.Children.Add(testStack);
            mainGrid.SetRow(testStack, 1);

            var buttonGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star}
                },
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    _btnShareProtokoll,_btnResetOfflineData,
                }
            };
            // Share goes in the left half and reset in the right half of the two equal columns.
            buttonGrid.SetColumn(_btnShareProtokoll, 0);
            buttonGrid.SetColumn(_btnResetOfflineData, 1);
            mainGrid.Children.Add(buttonGrid);
            mainGrid.SetRow(buttonGrid, 2);

            // Wrapped in a ScrollView so the long field list stays reachable on small screens.
            Content = new ScrollView
            {
                VerticalOptions = LayoutOptions.Fill,
                Content = mainGrid
            };

            // Derives the start mode from markers in the app code. For example, "test/abc" gives
            // Test, "x/develop/y" gives Develop, "test1/abc" gives Test1 (it lacks "test/"), an
            // empty code gives DirectLogin, and anything else gives Default.
            if (_txtAppCode.Text.Contains(("test/")))
            {
                StartMode = (int)CallingMode.Test;
            }
            else if (_txtAppCode.Text.Contains("develop/"))
            {
                StartMode = (int)CallingMode.Develop;
            }
            else if (_txtAppCode.Text.Contains("test1/"))
            {
                StartMode = (int)CallingMode.Test1;
            }
            else if (string.IsNullOrEmpty(_txtAppCode.Text))
            {
                StartMode = (int)CallingMode.DirectLogin;
            }
            else
            {
                StartMode = (int)CallingMode.Default;
            }
            // Attached last so the construction-time picker selection does not fire the handler.
            LangPicker.SelectedIndexChanged += LangPicker_SelectedIndexChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removed again in OnDisappearing, so the singleton's event does not keep a closed
            // settings page alive.
            Parameters.Instance.OnRefreshRingtoneChanged += Params_OnRefreshRingtoneChanged;
            // Settings are reinitialized before the stored password is read, each time the page
            // appears.
            App.UserSettings.Init();
            if (!string.IsNullOrEmpty(App.UserSettings.GetSettings("Password")))
            {
                // Replaces the password text with the sentinel only when a password is stored; if
                // none is stored, the entry keeps whatever it held.
                _txtPassword.Text = FakePassword;
            }
        }
        #region Main

        /// <summary>
        /// Copies the test URI entry into the shared service URI exactly as typed.
        /// </summary>
        private void SetUri()
        {
            Parameters.Instance.WebServiceUri = _txtTestUri.Text;
        }

        /// <summary>
        /// The boolean argument is ignored; the button text is re-read from the stored ringtone
        /// name.
        /// </summary>
        private void Params_OnRefreshRingtoneChanged(bool value)
        {
            _btnChangeRingtoneName.Text = App.UserSettings.GetSettings("RingtoneName");
        }

        private void BtnChangeRingtoneNameClicked(object sender, EventArgs e)
        {
            SetRingtone();
        }

        /// <summary>
        /// Shares the last lines of the log file through ShareService; the handler is async void,
        /// so the page does not wait for it.
        /// </summary>
        private async void BtnShareProtokollClicked(object sender, EventArgs e)
        {
            await ShareService.ShareLogFileLastLines();
        }

        /// <summary>
        /// Resets app data through the controller, drops the Parameters reference and empties the
        /// four login fields. Clearing the fields fires AuthField_TextChanged, which does nothing
        /// for these IDs.
        /// </summary>
        private void BtnResetOfflineDataClicked(object sender, EventArgs e)
        {
            _authController.ResetAppData();
            _params = null;
            _txtAppCode.Text = string.Empty;
            _txtCompanyNr.Text = string.Empty;
            _txtInitials.Text = string.Empty;
            _txtPassword.Text = string.Empty;
        }

        #endregion

        #region Navigation

        private void SetRingtone()
        {
            // Ringtone selection is handled by App.Notifier; the new name comes back through the
            // OnRefreshRingtoneChanged event.
            App.Notifier.SetRingtone();
        }

        private void LangPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means no item is selected; "EN" is stored, but the resource culture
            // and the controller are left unchanged.
            if (LangPicker.SelectedIndex == -1)
            {
                App.UserSettings.SetSettings("Culture", "EN");
                return;
            }
            var lang = LangPicker.Items[LangPicker.SelectedIndex];
            // Reverse lookup from display name to culture code, for example "English" in an
            // English UI to "EN"; the code goes to both the controller and the stored setting.
            _authController.Culture = Languages.FirstOrDefault(x => x.Value == lang).Key;
            App.UserSettings.SetSettings("Culture", Languages.FirstOrDefault(x => x.Value == lang).Key);
            // This pattern is false when _params is null after a reset as well as when not logged
            // in, so both cases switch the culture at once. A logged-in user in Default, Test,
            // Develop or Test1 mode also gets a login queued for when the page disappears, while a
            // logged-in DirectLogin user only has the setting saved.
            if (_params is {LoggedIn: true})
            {
                //Wenn User bereits angemeldet ist => Login beim Verlassen der Seite
                if (StartMode is (int)CallingMode.Default or (int)CallingMode.Test or (int)CallingMode.Develop or (int)CallingMode.Test1)
                {
                    AppResource.Culture = new CultureInfo(App.UserSettings.GetSettings("Culture"));
                    NeedLoginWhenDisappearing = true;
                    // Relabels the visible fields in the new culture; the picker's language names
                    // keep their construction-time text.
                    SetLanguageView();
                }
            }
            else
            {
                AppResource.Culture = new CultureInfo(App.UserSettings.GetSettings("Culture"));
                SetLanguageView();
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the handler added in OnAppearing, so a closed page no longer reacts to
            // ringtone changes.
            Parameters.Instance.OnRefreshRingtoneChanged -= Params_OnRefreshRingtoneChanged;
            if (NeedLoginWhenDisappearing)
            {
                // Logs in again with the stored app code, company number, initials and password,
                // so the session picks up the newly chosen culture. It runs in async void, so
                // nothing awaits it.
                await _authController.Login(App.UserSettings.GetSettings("AppCode"), App.UserSettings.GetSettings("CompanyNr"), App.UserSettings.GetSettings("Initials"), App.UserSettings.GetSettings("Password"));
            }
        }

        #endregion

        #region Debug/Test

        //Activating Debug Mode
        private void swDebugMode_Toggled(object sender, ToggledEventArgs e)
        {
            // Does nothing after the reset button has cleared _params.
            if (_params is null)
            {
                return;
            }

            // Besides the flag, the choice is stored as "ON" or "OFF", and switching on also sets
            // the GPS debug text.
            _params.DebugMode = e.Value;

            if (_params.DebugMode)
            {
                _params.GPSDebug = "Debug Mode ON";
                App.UserSettings.SetSettings("DebugMode", "ON");
            }
            else
            {
                App.UserSettings.SetSettings("DebugMode", "OFF");
            }
        }

        /// <summary>
        /// Toggling test mode enables or disables the URI entry and Save together, loads either
        /// Parameters.TestUri or the fixed default URI, and writes it to WebServiceUri at once;
        /// Save is then only needed for a hand-edited URI.
        /// </summary>
        private void swTestMode_Toggled(object sender, ToggledEventArgs e)
        {
            // Same reset guard as the debug switch: with _params null the entry and button stay as
            // they are.
            if (_params is null)
            {
                return;
            }

            _params.TestMode = e.Value;
            _txtTestUri.IsEnabled = e.Value;
            _btnTestSave.IsEnabled = e.Value;
            if (e.Value)
            {
                _txtTestUri.Text = Parameters.TestUri;
            }
            else
            {
                _txtTestUri.Text = "https://soap.timeservice.example/";

            }
            Parameters.Instance.WebServiceUri = _txtTestUri.Text;
        }
        #endregion

        #region Auth Fields

        /// <summary>
        /// Returns false if any of the four login fields is null or empty; a field holding only
        /// spaces counts as filled, and the GPS field is not checked.
        /// </summary>
        private bool AllFieldsFilled()
        {
            if (string.IsNullOrEmpty(_txtAppCode.Text) ||
                string.IsNullOrEmpty(_txtCompanyNr.Text) ||
                string.IsNullOrEmpty(_txtInitials.Text) ||
                string.IsNullOrEmpty(_txtPassword.Text)
            )
            {
                return false;
            }
            return true;
        }
        
        // Auth-Felder nachträgliches Ausfüllen
        private void AuthField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same handler serves every entry and tells them apart by ClassId; only the GPS
            // duration entry gets special handling.
            var entry = (Entry)sender;
            if (entry is null) return;

            switch (entry.ClassId)
            {
                case "txtAppCode":
                    break;
                case "txtCompanyNr":
                    break;
                case "txtInitials":
                    break;
                case "txtGPSRefreshDuration":
                    {
                        // Keeps the whole-number part of at most three digits. For example "12.5"
                        // becomes "12" and "12345" becomes "123". Writing the shortened text back
                        // fires this handler again, which then finds nothing to change. An empty
                        // entry stores "15", and a value of zero or less stores "1", while the
                        // entry itself keeps showing the truncated text.
                        var value = entry.Text.Split('.', ',')[0];
                        if (value.Length > 3) value = value.Remove(3);
                        if (entry.Text != value) entry.Text = value;
                        if (string.IsNullOrEmpty(value)) value = "15";
                        if (int.Parse(value) <= 0) value = "1";
                        App.UserSettings.SetSettings("GPSRefreshDuration", value);
                        break;
                    }
            }
        }
        #endregion
        #region Protokoll öffnen

        private void BtnOpenProtocollClicked(object sender, EventArgs e)
        {
            OpenProtocol();
        }

        private void OpenProtocol()
        {
            // Opens the protocol page without animation; the returned task is not awaited.
            Navigation.PushAsync(new ProtocolPage(), false);
        }

        /// <summary>
        /// Reveals all debug and test controls and refreshes the version text. Their enabled and
        /// toggled states are synced from TestMode only while _params is still set, so after a
        /// reset they are shown without that sync.
        /// </summary>
        private void ShowDebugComponents()
        {
            _lblOpenProtocoll.IsVisible = true;
            _btnOpenProtocoll.IsVisible = true;
            _lblDebugMode.IsVisible = true;
            _swDebugMode.IsVisible = true;
            _lblVersion.Text = "Version " + App.UserSettings.GetVersionBuild();
            _btnResetOfflineData.IsVisible = true;
            _swTestMode.IsVisible = true;
            _lblTestMode.IsVisible = true;
            _txtTestUri.IsVisible = true;
            _btnTestSave.IsVisible = true;
            if (_params == null)
            {
                return;
            }

            _txtTestUri.IsEnabled = _params.TestMode;
            _btnTestSave.IsEnabled = _params.TestMode;
            _swTestMode.IsToggled = _params.TestMode;

        }
        #endregion

        #region Languages

        /// <summary>
        /// Reapplies the resource strings after AppResource.Culture changes. The fixed English and
        /// German button texts, the debug labels and the picker items are not refreshed.
        /// </summary>
        private void SetLanguageView()
        {
            Title = AppResource.Field_Settings;
            _lblAppCode.Text = AppResource.Field_AppCode;
            _txtAppCode.Placeholder = AppResource.Field_AppCode;
            _lblCompanyNr.Text = AppResource.Field_CompanyNr;
            _txtCompanyNr.Placeholder = AppResource.Field_CompanyNr;
            _lblInitials.Text = AppResource.Field_Initials;
            _txtInitials.Placeholder = AppResource.Field_Initials;
            _lblPassword.Text = AppResource.Field_Password;
            _txtPassword.Placeholder = AppResource.Field_Password;
            _lblGpsRefreshDuration.Text = AppResource.Field_GPSRefreshDuration;
            _txtGpsRefreshDuration.Placeholder = "15";
            _lblLangPicker.Text = AppResource.Field_Language;
            LangPicker.Title = AppResource.Field_Language;
            _loginItem.Text = AppResource.Field_Login;
        }
        #endregion
        #region Commands

        /// <summary>
        /// Created on first access; the constructor's toolbar setup is that first access.
        /// </summary>
        public DelegateCommand LoginCommand => _loginCommand ?? (_loginCommand = new DelegateCommand(ExecuteLoginCommand));

        private async void ExecuteLoginCommand()
        {
            if (AllFieldsFilled())
            {
                //Parameters Clear wenn User neu anmeldet
                try
                {
                    // Compares the stored identity with the lowercased input, so typing "ABC"
                    // matches a stored "abc". Any difference, such as stored company "12" against
                    // typed "13", resets offline data and user parameters. Expense lists are
                    // cleared on every attempt, and if any of this throws, the exception goes to
                    // the protocol and login still proceeds.
                    if (!App.UserSettings.GetSettings("CompanyNr").Equals(_txtCompanyNr.Text.ToLower()) ||
                        !App.UserSettings.GetSettings("AppCode").Equals(_txtAppCode.Text.ToLower()) ||
                        !App.UserSettings.GetSettings("Initials").Equals(_txtInitials.Text.ToLower()))
                    {
                        OfflineDataController.ResetOfflineData();
                        OfflineDataController.ResetUserParams();
                    }
                    ExpensesService.ClearExpensesLists();
                }
                catch (Exception exception)
                {
                    App.UserSettings.WriteProtocol(exception);
                }

                // An unchanged sentinel means the stored password value is passed on as is;
                // otherwise the typed password is encrypted together with the lowercased app code,
                // company number and initials.
                var encrypedPassword = _txtPassword.Text == FakePassword
                    ? App.UserSettings.GetSettings("Password")
                    : _authController.EncryptPassword(_txtPassword.Text, _txtAppCode.Text.ToLower(),
                        _txtCompanyNr.Text.ToLower(), _txtInitials.Text.ToLower());

                // Cleared before an explicit login so a re-login queued by an earlier language
                // change does not run again in OnDisappearing.
                NeedLoginWhenDisappearing = false;
                await _authController.Login(_txtAppCode.Text.ToLower(), _txtCompanyNr.Text.ToLower(), _txtInitials.Text.ToLower(), encrypedPassword);
            }
            else
            {
                // Shows a warning when any of the four login fields is empty; no login is
                // attempted.
                App.Notifier.Notify(AppResource.Field_Warning, AppResource.Text_FillAllFields, (int)NotificationType.Warning, true, false);
            }
        }
        #endregion
    }
}

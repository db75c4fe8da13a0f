/*
 * Builds a page entirely in code and keeps its controls in step with the shared Parameters and
 * MissionObject singletons by reacting to their change events. The constructor subscribes the
 * handlers, creates the retry timers and controllers, and then lays out the grid. The Loaded
 * handler then reads the stored settings, logs in, loads pending jobs and checks connectivity.
 * Tapping the central image starts or stops activity through PZEPageController, and
 * SetMissionSelectionVisibility recomputes which mission controls show from the role, the active
 * state and the offline state. Losing GPS or internet adds a warning toolbar item and starts a
 * timer that keeps rechecking until the flag reports working again.
 */
using BraleTec.Control;
using BraleTec.Helpers;
using BraleTec.Model;
using GartaRio.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using BraleTec.Services;
using BraleTec.View;
using BraleTec;
using BraleTec.ViewModels;
using GartaRio;
using static BraleTec.MissionController;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace BraleTec
{
    public class PZEPage : StartBDECommon
    {
        #region Variables

        private Label lblTest;

        /// <summary>
        /// Central image tapped to start or stop activity. Its Source switches between two images
        /// in Params_OnActiveChanged, and it is hidden while a tap is being processed.
        /// </summary>
        public Image btnActivity;
        private Image btnAnalyses;
        private Image btnAddition;
        private Image btnPendingJobs;
        private Label lblUnder;
        private Label lblTop;
        private Label lblMode;
        private Label lblRole;
        /// <summary>
        /// Shown exactly while Params.Offline is true, through Params_OnOfflineChanged.
        /// </summary>
        public Label lblOffline;
        private Label lblGPSDebug;
        private Label lblTrackingTimeDebug;
        private ToolbarItem MenuItem;
        private ToolbarItem WarningInternet;
        private ToolbarItem WarningGPS;
        /// <summary>
        /// Renders the HTML from MissionObject.NextMission. Google Maps links are handed to the
        /// system launcher instead of loading inside the view.
        /// </summary>
        private WebView WVNextMission;
        private Label goPreviousMission;
        private Label goNextMission;
        /// <summary>
        /// Gains a timestamped entry for every GPS debug message and is not trimmed here; only the
        /// newest five entries are displayed.
        /// </summary>
        List<string> GPSDebugList;
        private ScrollView ScrollViewDebug;
        private ScrollView ScrollViewTrackingDebug;
        /// <summary>
        /// Started when the internet flag drops and stopped when it returns. The IsRunning check
        /// before Start keeps repeated loss events from restarting it.
        /// </summary>
        private Model.Timer RetryInternetTimer;
        /// <summary>
        /// Same pattern as the internet timer, but driven by the GPS flag and using a shorter
        /// interval argument.
        /// </summary>
        private Model.Timer RetryGPSTimer;

        /// <summary>
        /// Receives this page and does the actual start and stop of activity, the tracking and the
        /// rendering of the current mission.
        /// </summary>
        private PZEPageController StartController;

        private AuthenticationController AuthController;
        private AdditionsController AddController;

        private Parameters Params;
        private MissionObject Mission;
        private SessionObject Session;
        /// <summary>
        /// Blocks a second action sheet while one is open. ShowMenu resets it on both its normal
        /// path and its exception path.
        /// </summary>
        private bool _showingMenu = false;

        #endregion

        /// <summary>
        /// The shared error and message handlers go to the base page, which lets the page route
        /// failures the same way as the other pages.
        /// </summary>
        public PZEPage() : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
        {
            try
            {
                #region Init Variables

                // All three are process-wide singletons, so the flags read here are the same
                // values that the controllers and other pages change.
                Params = Parameters.Instance;
                Mission = MissionObject.Instance;
                Session = SessionObject.Instance;

                Params.OnInternetChanged += Params_OnInternetChanged;
                Params.OnGPSChanged += Params_OnGPSChanged;
                Params.OnActiveChanged += Params_OnActiveChanged;
                Params.OnLoggedInChanged += Params_OnLoggedInChanged;
                Params.OnAnalysesAllowedChanged += Params_OnAnalysesAllowedChanged;
                Params.OnIsLoadingChanged += Params_OnIsLoadingChanged;
                Params.OnModeChanged += Params_OnModeChanged;
                Params.OnOpenBDEChanged += Params_OnOpenBDEChanged;
                Params.OnGPSDebugChanged += Params_OnGPSDebugChanged;
                Params.OnTrackingDebugChanged += Params_OnTrackingDebugChanged;
                Params.OnPendingJobsChanged += Params_OnPendingJobsChanged;
                Params.OnOfflineChanged += Params_OnOfflineChanged;

                Mission.OnGoTimeChanged += Mission_OnGoTimeChanged;
                Mission.OnGenAdressChanged += Mission_OnGenAdressChanged;
                Mission.OnPZECommentChanged += Mission_OnPZECommentChanged;
                Mission.OnPZEPictureListChanged += Mission_OnPZEPictureListChanged;
                Mission.OnNextMissionChanged += Mission_OnNextMissionChanged;

                // Each tick only runs a GPS or internet check. The change handlers stop the timer
                // once the corresponding flag reports working again.
                RetryGPSTimer = new Model.Timer();
                RetryGPSTimer.OnTick += RetryGPSTimer_OnTick;

                RetryInternetTimer = new Model.Timer();
                RetryInternetTimer.OnTick += RetryInternetTimer_OnTick;

                StartController = new PZEPageController(this);

                AuthController = new AuthenticationController(this);
                // In this file it is used only to start the pending-jobs check timer when pending
                // jobs appear.
                AddController = new AdditionsController(null, false);

                // The offline database is prepared before any UI exists and before the Loaded
                // handler can start offline logic.
                OfflineDataController.InitializeOfflineDb();

                GPSDebugList = new List<string>();

                #endregion

                // Runs after the controllers exist, because gesture commands and handlers created
                // in BuildUi call into them.
                BuildUi();

                // Startup work that needs awaiting (login, expenses query, navigation) is deferred
                // to Loaded, since a constructor cannot await.
                this.Loaded += PZEPage_Loaded;
            }
            catch (Exception ex)
            {
                // The message, the inner exception and the stack trace are written to the protocol
                // before the error is reported. The page stays with whatever was built up to the
                // failure.
                App.UserSettings.WriteProtocol($"PZEPage initialization failed. Exception: {ex.Message}{Environment.NewLine}InnerException: {ex.InnerException}Stack Trace: {ex.StackTrace}");
                EventHandledController.ErrorHandler.SendError(ex);
            }
        }

        /// <summary>
        /// Order matters: stored settings are initialised and the mission and parameters reloaded
        /// before CheckSettings decides between normal startup and forcing the authentication page.
        /// </summary>
        private async void PZEPage_Loaded(object sender, EventArgs e)
        {
            App.UserSettings.Init();
            Mission.ReloadMission();
            Params.ReloadParameters();

            if (SettingsController.CheckSettings())
            {
                // The session login object is rebuilt from the stored settings on each load.
                // DeviceID and DeviceName stay null when App.DeviceSystem is null, because of the
                // null-conditional access.
                Session.WSLogin = new ServiceReference1.Login()
                {
                    AppCode = App.UserSettings.GetSettings("AppCode"),
                    CompanyNumber = App.UserSettings.GetSettings("CompanyNr"),
                    Initials = App.UserSettings.GetSettings("Initials"),
                    PasswordHash = App.UserSettings.GetSettings("Password"),
                    DeviceID = App.DeviceSystem?.GetDeviceID(),
                    DeviceName = App.DeviceSystem?.GetDeviceName(),
                    AppVersion = App.UserSettings.GetVersionBuild()
                };

                // Login runs only when not already logged in, so a repeated Loaded event does not
                // log in twice.
                if (!Params.LoggedIn)
                {
                    await AuthController.Login(App.UserSettings.GetSettings("AppCode"),
                        App.UserSettings.GetSettings("CompanyNr"),
                        App.UserSettings.GetSettings("Initials"),
                        App.UserSettings.GetSettings("Password"));
                }

                // The pending-jobs flag is only ever set to true here, when the device holds at
                // least one stored job. It is not cleared when the list is empty.
                var pendingJobs = PendingJobs.Instance;
                pendingJobs.LoadPendingJobsFromDevice();

                if (pendingJobs.Items.Count > 0)
                {
                    Params.PendingJobs = true;
                }

                // Connectivity is refreshed before the expenses query so that the menu and the
                // handlers see a current value.
                Params.InternetWorking = App.ConnectivityChecker.CheckInternetConnection();

                btnActivity.IsVisible = true;

                // While this flag is true, ShowMenu queries ExpensesService again each time it
                // opens instead of trusting the stored ExpensesAllowed value.
                Params.ExpensesAllowedLoading = true;

                Params.ExpensesAllowed = await ExpensesService.ExpensesAllowed();

                // Offline start: when the stored BDE state is Ende and the BDE page is not already
                // open, that page is pushed without animation.
                if (Params.Offline)
                {
                    Params.Active = Params.Active;
                    Params.BDEActive = Params.BDEActive;

                    if (Params.BDEActive == Parameters.ActiveState.Ende && !Params.IsBDEPageOpen)
                    {
                        await this.Navigation.PushAsync(new BDEPage(), false);
                    }
                }

                // Shows the next-mission view only when HTML is present.
                // SetMissionSelectionVisibility, run on every appearance, can override this.
                WVNextMission.IsVisible = !string.IsNullOrEmpty(MissionObject.Instance.NextMission);

                // Marks that the first full start has completed for this session.
                Session.FirstStart = false;
            }
            else
            {
                await this.Navigation.PushAsync(new AuthenticationPage());
            }

            // Runs in both branches, so the test-mode label is set even when the authentication
            // page was pushed.
            lblTest.IsVisible = Params.TestMode;
        }

        protected override void OnAppearing()
        {
            // Added once: the page appears again each time the user comes back to it.
            if (OperatingSystem.IsAndroid() && !this.Behaviors.OfType<StatusBarBehavior>().Any())
            {
                this.Behaviors.Add(new StatusBarBehavior
                {
                    StatusBarColor = Colors.Black,
                    StatusBarStyle = StatusBarStyle.LightContent
                });
            }

            // Recomputed on every appearance, because the role, the mission list or the active
            // state can change while another page is on top.
            SetMissionSelectionVisibility();

            base.OnAppearing();
        }

        /// <summary>
        /// Creates every control and places them in a five-row, three-column grid in which several
        /// controls share cells. Visibility is decided later by the event handlers.
        /// </summary>
        private void BuildUi()
        {
            lblTest = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = Colors.Yellow,
                FontSize = 20,
                FontAttributes = DefaultView.HeaderAttributes,
                IsVisible = false,
                Text = "TEST MODE!"
            };

            btnAddition = new Image()
            {
                Source = ImageSource.FromFile("pin.png"),
                WidthRequest = 40,
                HeightRequest = 40,
                IsVisible = false
            };

            btnAddition.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(btnAddition_Clicked)
            });

            // Starts with an empty source and hidden. Params_OnActiveChanged assigns the real
            // image, and the Loaded handler makes it visible.
            btnActivity = new Image()
            {
                Source = "",
                WidthRequest = 200,
                HeightRequest = 200,
                IsVisible = false
            };

            btnActivity.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(btnActivity_Clicked)
            });

            btnAnalyses = new Image()
            {
                Source = ImageSource.FromFile("analyses.png"),
                IsVisible = false
            };

            btnAnalyses.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(btnAnalyses_Clicked)
            });

            btnPendingJobs = new Image()
            {
                Source = ImageSource.FromFile("server_warning.png"),
                IsVisible = false
            };

            btnPendingJobs.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(btnPendingJobs_Clicked)
            });

            lblUnder = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = DefaultView.FontColor,
                FontSize = DefaultView.HeaderSize,
                FontAttributes = DefaultView.HeaderAttributes,
                IsVisible = true
            };

            lblTop = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = DefaultView.FontColor,
                FontSize = DefaultView.TextSize,
                FontAttributes = DefaultView.HeaderAttributes
            };

            lblMode = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = DefaultView.FontColor,
                FontSize = DefaultView.TextSize,
                FontAttributes = DefaultView.HeaderAttributes,
                IsVisible = false
            };

            lblRole = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = DefaultView.FontColor,
                FontSize = DefaultView.TextSize,
                FontAttributes = DefaultView.HeaderAttributes,
                IsVisible = true
            };

            lblOffline = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = DefaultView.FontColor,
                FontSize = DefaultView.TextSize,
                FontAttributes = DefaultView.HeaderAttributes,
                IsVisible = false,
                Text = BraleTec.Resources.AppResource.Text_OfflineMode
            };

            // Initial visibility comes from DebugMode as it is before the stored DebugMode setting
            // is applied at the end of this method. Later visibility is set by the debug handlers.
            lblGPSDebug = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = DefaultView.FontColor,
                FontSize = DefaultView.TextSize - 3,
                FontAttributes = 0,
                IsVisible = Params.DebugMode,
                Text = "Debug Mode ON"
            };

            lblTrackingTimeDebug = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = DefaultView.FontColor,
                FontSize = 8,
                FontAttributes = 0,
                IsVisible = Params.DebugMode,
                Text = ""
            };

            ScrollViewDebug = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Children =
                    {
                        lblGPSDebug
                    }
                }
            };

            ScrollViewTrackingDebug = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Children =
                    {
                        lblTrackingTimeDebug
                    }
                }
            };

            // Starts hidden. The Loaded handler and SetMissionSelectionVisibility decide whether
            // it shows.
            WVNextMission = new WebView
            {
                Margin = new Thickness(5),
                IsVisible = false
            };

            // On iOS the web view gets a minimum size and fills its cells. Other platforms centre
            // it on a transparent background.
            if (OperatingSystem.IsIOS())
            {
                WVNextMission.MinimumHeightRequest = 250;
                WVNextMission.MinimumWidthRequest = 250;
                WVNextMission.HorizontalOptions = LayoutOptions.FillAndExpand;
                WVNextMission.VerticalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                WVNextMission.HorizontalOptions = LayoutOptions.Center;
                WVNextMission.BackgroundColor = Colors.Transparent;
            }

            WVNextMission.Navigating += WVNextMissionOnNavigating;


            // Rows are star, auto, star, auto, auto. Row 0 holds the mission area, row 1 the
            // activity image, row 2 the lower text and the debug output, row 3 the role, and row 4
            // the bottom controls. Android adds a 50-unit bottom margin.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                Margin = OperatingSystem.IsAndroid() ? new Thickness(10, 10, 10, 50) : new Thickness(10)
            };

            // Controls in the same cell are layered in the order they are added. The arrow labels
            // therefore sit above the full-width web view added before them and stay tappable.
            grid.Add(btnPendingJobs, 2, 0);
            btnPendingJobs.VerticalOptions = LayoutOptions.Start;

            grid.Add(lblTop, 0, 0);
            Grid.SetColumnSpan(lblTop, 3);
            lblTop.HorizontalOptions = LayoutOptions.Center;

            grid.Add(WVNextMission, 0, 0);
            Grid.SetColumnSpan(WVNextMission, 3);

            // Both arrows start hidden. Only SetMissionSelectionVisibility shows them, for roles
            // that use mission selection.
            goPreviousMission = new Label { Text = "<", FontSize = 40, TextColor = Colors.White, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(10, 25, 10, 5), IsVisible = false };
            goPreviousMission.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(lblPreviousMission_Clicked)
            });
            grid.Add(goPreviousMission, 0, 0);

            goNextMission = new Label { Text = ">", FontSize = 40, TextColor = Colors.White, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(10, 25, 10, 5), IsVisible = false };
            goNextMission.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(lblNextMission_Clicked)
            });
            grid.Add(goNextMission, 2, 0);

            grid.Add(btnActivity, 0, 1);
            Grid.SetColumnSpan(btnActivity, 3);

            grid.Add(lblTest, 1, 2);

            grid.Add(lblUnder, 0, 2);
            Grid.SetColumnSpan(lblUnder, 3);
            lblUnder.VerticalOptions = LayoutOptions.Start;
            lblUnder.HorizontalOptions = LayoutOptions.Center;
            lblUnder.Margin = 10;

            grid.Add(lblRole, 0, 3);
            Grid.SetColumnSpan(lblRole, 3);
            lblRole.HorizontalOptions = LayoutOptions.Center;

            // The addition pin, the offline label, the mode label and the analyses image all share
            // row 4. The labels span all columns and are aligned to stay centred between the pin
            // and the analyses image.
            grid.Add(btnAddition, 0, 4);

            grid.Add(lblOffline, 0, 4);
            Grid.SetColumnSpan(lblOffline, 3);
            lblOffline.VerticalOptions = LayoutOptions.End;
            lblOffline.HorizontalOptions = LayoutOptions.Center;

            grid.Add(lblMode, 0, 4);
            Grid.SetColumnSpan(lblMode, 3);
            lblMode.HorizontalOptions = LayoutOptions.Center;

            grid.Add(btnAnalyses, 2, 4);

            // Both debug scroll views overlay row 2. The GPS one stays at the top of the row and
            // the tracking one is pushed to the bottom.
            grid.Add(ScrollViewDebug, 0, 2);
            Grid.SetColumnSpan(ScrollViewDebug, 3);

            grid.Add(ScrollViewTrackingDebug, 0, 2);
            Grid.SetColumnSpan(ScrollViewTrackingDebug, 3);
            ScrollViewTrackingDebug.VerticalOptions = LayoutOptions.End;

            Content = grid;

            BackgroundImageSource = ImageSource.FromFile("background.png");

            #region Toolbaritems

            // Both warning items are created but not added. The GPS and internet handlers add them
            // only while the matching flag is false.
            WarningInternet = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile("warning_internet.png"),
                Command = new Command(InternetWarning)
            };

            WarningGPS = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile("warning_gps.png"),
                Command = new Command(GPSWarning)
            };

            MenuItem = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile("menu.png"),
                Command = new Command(ShowMenu)
            };

            // Only the menu is shown at first. The change handlers later re-add it after any
            // warning so that it stays last.
            ToolbarItems.Add(MenuItem);

            #endregion

            // Debug mode is switched on only when the stored setting is exactly "ON". It is never
            // switched off here.
            if (App.UserSettings.GetSettings("DebugMode") == "ON")
            {
                Params.DebugMode = true;
            }
        }

        /// <summary>
        /// about:blank navigations are cancelled. Google Maps links are cancelled in the view and
        /// opened by the system launcher. Every other URL loads inside the view.
        /// </summary>
        private async void WVNextMissionOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url == "about:blank")
            {
                e.Cancel = true;
                return;
            }
            
            if (e.Url.StartsWith("https://www.google.com/maps"))
            {
                e.Cancel = true;
                try
                {
                    // Any failure to open the external link is swallowed, so a tap that cannot be
                    // handled does nothing.
                    await Launcher.OpenAsync(new Uri(e.Url));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Advances the shared mission cursor first, then has the controller render whichever
        /// mission is now current.
        /// </summary>
        private async void lblNextMission_Clicked()
        {
            MissionController.Instance.MoveNext();

            await StartController.ShowNextMission();
        }

        /// <summary>
        /// Mirror of the next handler, moving the shared cursor back one mission before rendering.
        /// </summary>
        private async void lblPreviousMission_Clicked()
        {
            MissionController.Instance.MovePrevious();

            await StartController.ShowNextMission();
        }

        /// <summary>
        /// Marshalled to the main thread because the flag can change off the UI thread. The button
        /// shows only when jobs are pending and the user is logged in.
        /// </summary>
        private void Params_OnPendingJobsChanged(bool value)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                btnPendingJobs.IsVisible = value && Params.LoggedIn;

                if (value)
                {
                    // The check timer is started on the thread pool and not awaited, so the UI
                    // callback returns at once and the result is discarded.
                    Task.Run(async () =>
                    {
                        return await AddController.CheckPendingJobsTimerStart();
                    });
                }
            });
        }

        private void Params_OnAnalysesAllowedChanged(bool value)
        {
            //analysis
            btnAnalyses.IsVisible = value;
        }

        /// <summary>
        /// Does nothing while logged out. Otherwise it picks one of three layouts. A role with
        /// UseMissionSelection is handled first even if UseQrCode is also set. Offline mode then
        /// hides all mission controls.
        /// </summary>
        public void SetMissionSelectionVisibility()
        {
            if (!Params.LoggedIn)
            {
                return;
            }

            // Example: mission selection with a non-empty list and Active false shows the web view
            // and both arrows. Once Active turns true, all three are hidden.
            if (Params.CurrentRole.UseMissionSelection)
            {
                //use mission selection
                if(MissionController.Instance.IsEmpty)
                {
                    goNextMission.IsVisible = false;
                    goPreviousMission.IsVisible = false;
                    btnActivity.IsEnabled = false;
                    return;
                }

                btnActivity.IsEnabled = true;

                WVNextMission.IsVisible = !Params.Active;
                goNextMission.IsVisible = !Params.Active;
                goPreviousMission.IsVisible = !Params.Active;
                lblTop.IsVisible = !string.IsNullOrEmpty(Mission.GenAdress);
            }
            else if (Params.CurrentRole.UseQrCode)
            {
                //use QR code
                btnActivity.IsEnabled = true;

                WVNextMission.IsVisible = !Params.Active;
                goNextMission.IsVisible = false;
                goPreviousMission.IsVisible = false;
                lblTop.IsVisible = !string.IsNullOrEmpty(Mission.GenAdress);
            }
            else
            {
                //normal
                btnActivity.IsEnabled = true;
                WVNextMission.IsVisible = false;
                goNextMission.IsVisible = false;
                goPreviousMission.IsVisible = false;
                lblTop.IsVisible = false;
            }

            if (Params.Offline)
            {
                goNextMission.IsVisible = false;
                goPreviousMission.IsVisible = false;
                WVNextMission.IsVisible = false;
            }

            // Analyses shows only when online and allowed, which matches the rule applied by the
            // internet and offline handlers.
            btnAnalyses.IsVisible = !Params.Offline && Params.AnalysesAllowed;
        }

        private void Params_OnLoggedInChanged(bool value)
        {
            // An empty role name leaves the previous role text in place rather than blanking the
            // label.
            if (!string.IsNullOrEmpty(Params.CurrentRoleName))
            {
                lblRole.Text = Params.CurrentRoleName;
            }

            SetMissionSelectionVisibility();

            // Overrides whatever SetMissionSelectionVisibility set for lblTop. The address shows
            // only when logged in, active, online and non-empty.
            lblTop.IsVisible = value && Params.Active && !string.IsNullOrEmpty(Mission.GenAdress) && Params.InternetWorking;
            lblUnder.IsVisible = value;
        }

        /// <summary>
        /// Swaps the activity image and the lower label between their active and inactive forms and
        /// may start tracking. It always makes the activity image visible again, including after a
        /// failure.
        /// </summary>
        private void Params_OnActiveChanged(bool value)
        {
            try
            {
                if (value)
                {
                    //Active
                    btnActivity.Source = ImageSource.FromFile(GetActivityButtonString((int)Parameters.ActiveState.Ende));
                    SetMissionSelectionVisibility();

                    lblUnder.FontSize = DefaultView.HeaderSize;
                    lblUnder.IsVisible = !string.IsNullOrEmpty(Mission.GoTime);

                    // Tracking starts only when all of these hold: not already tracking, the
                    // mission is within tolerance, the role type is BdeGeplant, no offline upload
                    // is running, and GPSPositionTolerance is non-zero.
                    if (!Params.IsTracking && !Mission.OutOfTolerance && Params.CurrentRole.RoleType == ServiceReference1.RoleTypeEnum.BdeGeplant && !Params.IsSendingOffline && Mission.GPSPositionTolerance != 0)
                    {
                        StartController.StartTracking(Params.TrackingIntervall);
                    }
                }
                else
                {
                    btnActivity.Source = ImageSource.FromFile(GetActivityButtonString((int)Parameters.ActiveState.Start));
                    Params.GPSDebug = "*** Params.IsTracking = " + (Params.IsTracking ? "true" : "false");
                    lblTop.IsVisible = false;
                    lblUnder.FontSize = DefaultView.TextSize;
                    // When inactive, the lower label switches to text size and shows
                    // Params.Annotation, hidden if the annotation is empty.
                    lblUnder.IsVisible = !string.IsNullOrEmpty(Params.Annotation);
                    lblUnder.Text = Params.Annotation;
                    SetMissionSelectionVisibility();
                }
                // Re-shows the image that btnActivity_Clicked hid while processing the tap.
                btnActivity.IsVisible = true;
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("Active changed event PZE failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                EventHandledController.ErrorHandler.SendError(ex);
                btnActivity.IsVisible = true;
            }
        }

        /// <summary>
        /// Losing GPS adds the warning item once, keeps the menu item last and starts the retry
        /// timer. Regaining GPS removes the warning and stops the timer.
        /// </summary>
        private void Params_OnGPSChanged(bool value)
        {
            App.Log($"GPS Working = {value}");

            if (!value)
            {
                // The menu is removed and re-added so that the warning item is inserted before it
                // in the toolbar.
                ToolbarItems.Remove(MenuItem);

                if (!ToolbarItems.Contains(WarningGPS))
                {
                    ToolbarItems.Add(WarningGPS);
                }

                ToolbarItems.Add(MenuItem);
                if (!RetryGPSTimer.IsRunning)
                {
                    // The interval argument of 10 is shorter than the 120 used for internet
                    // retries.
                    RetryGPSTimer.Start(10);
                }
            }
            else
            {
                ToolbarItems.Remove(WarningGPS);
                RetryGPSTimer.Stop();
            }
        }

        /// <summary>
        /// Every message is appended to GPSDebugList even when debug mode is off. Only display is
        /// gated by DebugMode, and any error in this path is written to the console and ignored.
        /// </summary>
        private void Params_OnGPSDebugChanged(string value)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    int maxItemsToShow = 5;

                    GPSDebugList.Add(DateTime.Now.ToString("HH:mm:ss") + " > " + value);

                    if (Params.DebugMode)
                    {
                        //only show last 5 debugs (then new ones are shown, the old one "jump out")
                        List<string> itemsToShow;

                        // Example: with 7 entries, Skip(7 - 5) = Skip(2) leaves entries 3 to 7.
                        // With 5 or fewer, the whole list is shown.
                        if (GPSDebugList.Count > maxItemsToShow)
                        {
                            itemsToShow = GPSDebugList.Skip(Math.Max(0, GPSDebugList.Count() - maxItemsToShow)).ToList();
                        }
                        else
                        {
                            itemsToShow = GPSDebugList.ToList();
                        }

                        string result = string.Empty;
                        string resultComplete = string.Empty;

                        foreach (string item in itemsToShow)
                        {
                            result += item + Environment.NewLine;
                        }

                        foreach (string item in GPSDebugList)
                        {
                            resultComplete += item + Environment.NewLine;
                        }

                        lblGPSDebug.IsVisible = true;
                        lblGPSDebug.Text = result;
                        // The scroll is started and not awaited, so the label text is already
                        // updated when it runs.
                        this.ScrollViewDebug.ScrollToAsync(lblGPSDebug, ScrollToPosition.End, false);
                    }
                    else
                    {
                        lblGPSDebug.IsVisible = false;
                    }
                }
                catch
                {
                    Console.WriteLine("Debug error is ignored");
                }
            });
        }

        /// <summary>
        /// Only toggles the tracking debug label's visibility to match DebugMode. It runs on the
        /// main thread, and errors are ignored.
        /// </summary>
        private void Params_OnTrackingDebugChanged(string value)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (Params.DebugMode)
                    {
                        lblTrackingTimeDebug.IsVisible = true;
                    }
                    else
                    {
                        lblTrackingTimeDebug.IsVisible = false;
                    }
                }
                catch
                {
                    Console.WriteLine("Debug error is ignored");
                }
            });
        }

        /// <summary>
        /// Internet loss sets Offline, which shows the offline label through its own handler, adds
        /// the warning item once and starts the retry timer. Restoration reverses each step.
        /// </summary>
        private void Params_OnInternetChanged(bool value)
        {
            App.UserSettings.WriteProtocol("Internet Working = " + value.ToString());

            //analyses
            btnAnalyses.IsVisible = value && Params.AnalysesAllowed;

            if (!value)
            {
                Params.Offline = true;

                ToolbarItems.Remove(MenuItem);

                if (!ToolbarItems.Contains(WarningInternet))
                {
                    ToolbarItems.Add(WarningInternet);
                }

                ToolbarItems.Add(MenuItem);

                if (!RetryInternetTimer.IsRunning)
                {
                    RetryInternetTimer.Start(120);
                }
            }
            else
            {
                ToolbarItems.Remove(MenuItem);

                if (ToolbarItems.Contains(WarningInternet))
                {
                    ToolbarItems.Remove(WarningInternet);
                }

                ToolbarItems.Add(MenuItem);

                // The retry timer is stopped before Offline is cleared, so no further retry tick
                // is scheduled once the page is back online.
                RetryInternetTimer.Stop();
                
                Params.Offline = false;
            }
        }

        /// <summary>
        /// Analyses visibility is set again here, so the last of the internet and offline handlers
        /// to run decides it.
        /// </summary>
        private void Params_OnOfflineChanged(bool value)
        {
            App.UserSettings.WriteProtocol($"Offline Modus = {value}");

            //analyses
            btnAnalyses.IsVisible = !value && Params.AnalysesAllowed;
            lblOffline.IsVisible = value;
        }

        /// <summary>
        /// An empty text hides the loading overlay. Any other text first hides the current overlay
        /// and then shows the new one, so successive texts replace each other instead of stacking.
        /// </summary>
        private void Params_OnIsLoadingChanged(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(text, Acr.UserDialogs.MaskType.Black);
            }
        }

        private void Params_OnModeChanged(int value)
        {
            // The title is reset to the app name on every mode change, whatever the mode value.
            Title = BraleTec.Resources.AppResource.AppName;

            // Modes Test and Test1 both show the test-mode text, each with a different suffix.
            // Default and any unknown mode hide the label.
            switch (value)
            {
                case (int)CallingMode.Default:
                    lblMode.Text = "";
                    lblMode.IsVisible = false;
                    break;

                case (int)CallingMode.Test:
                    lblMode.Text = BraleTec.Resources.AppResource.Text_TestMode + " NEU (ohne Kentico)";
                    lblMode.IsVisible = true;
                    break;

                case (int)CallingMode.Develop:
                    lblMode.Text = BraleTec.Resources.AppResource.Text_DevelopmentMode;
                    lblMode.IsVisible = true;
                    break;

                case (int)CallingMode.Test1:
                    lblMode.Text = BraleTec.Resources.AppResource.Text_TestMode + " ALT (mit Kentico)";
                    lblMode.IsVisible = true;
                    break;

                default:
                    lblMode.Text = "";
                    lblMode.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// The value argument is not used. The decision reads BDEAllowed and IsOpenBDE from Params
        /// and pushes the BDE page only if it is not already open.
        /// </summary>
        private void Params_OnOpenBDEChanged(bool value)
        {
            if (Params.BDEAllowed && Params.IsOpenBDE)
            {
                if (!Params.IsBDEPageOpen)
                {
                    // Pushed without awaiting, so the handler continues before the navigation
                    // completes.
                    this.Navigation.PushAsync(new BDEPage(), false);
                }
                Params.BDEActive = Params.BDEActive;
            }
        }

        /// <summary>
        /// On iOS an empty address puts a fixed HTML document with a solid background style into
        /// lblTop. Any other value, or any value on other platforms, is shown as it is.
        /// </summary>
        private void Mission_OnGenAdressChanged(string value)
        {
            if(string.IsNullOrEmpty(value) && OperatingSystem.IsIOS())
            {
                lblTop.Text = @"<!DOCTYPE html>
<html lang=""en"">
<head>
  <meta charset=""UTF-8"">
  <title>Red Background</title>
  <style>
    body {
      margin: 0;
      background-color: #B62D26;
    }
  </style>
</head>
<body>
</body>
</html>";
            }
            else
            {
                lblTop.Text = value;
            }

        }

        /// <summary>
        /// Null is ignored and leaves the previous text. An "HH:mm" value gets the
        /// estimated-end-time prefix, and anything else is shown unchanged.
        /// </summary>
        private void Mission_OnGoTimeChanged(string value)
        {
            if (value != null)
            {
                //check if valid time format and only show end estimation text if possible
                if (IsValidTime(value))
                {

                    // Example: "17:30" becomes the localized estimated-end-time text followed by
                    // ": 17:30". An empty string fails the parse and clears the label.
                    lblUnder.Text = BraleTec.Resources.AppResource.Text_EstimatedEndtime + ": " + value;
                }
                else
                {
                    lblUnder.Text = value;
                }
            }
        }

        /// <summary>
        /// Parses with the invariant culture and the exact "HH:mm" pattern, turning any exception
        /// into false. "17:30" passes, while "25:00" and "17:30:00" fail.
        /// </summary>
        private bool IsValidTime(string value)
        {
            try
            {
                var parsedTime = DateTime.ParseExact(value, "HH:mm", CultureInfo.InvariantCulture);

                return true; // The time format is valid
            }
            catch
            {
                return false; // The time format is invalid
            }
        }

        /// <summary>
        /// Ignores calls made before the web view exists and empty values, so the last HTML stays
        /// shown. On Android the page's html background-color rule is removed before rendering.
        /// </summary>
        private void Mission_OnNextMissionChanged(string value)
        {
            if(WVNextMission == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (OperatingSystem.IsAndroid())
            {
                value = value.Replace("html {background-color: #B62D26}", string.Empty);
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Assigned on the main thread because mission updates can arrive from background
                // work.
                WVNextMission.Source = new HtmlWebViewSource { Html = value };
            });
        }

        /// <summary>
        /// Each of the two handlers passes its own new value and reads the other input from
        /// Mission, so the addition pin reflects both the comment and the picture list.
        /// </summary>
        private void Mission_OnPZECommentChanged(string value)
        {
            btnAddition.IsVisible = AdditionButtonVisible(value, Mission.PZEPictureList);
        }

        private void Mission_OnPZEPictureListChanged(System.Collections.Generic.List<string> value)
        {
            btnAddition.IsVisible = AdditionButtonVisible(Mission.PZEComment, value);
        }

        /// <summary>
        /// Each tick rechecks GPS through the controller. The timer keeps ticking until
        /// Params_OnGPSChanged stops it.
        /// </summary>
        private async void RetryGPSTimer_OnTick(object sender, EventArgs e)
        {
            await StartController.CheckGPS();
        }

        /// <summary>
        /// Each tick retests the connection. The timer runs until Params_OnInternetChanged receives
        /// true and stops it.
        /// </summary>
        private async void RetryInternetTimer_OnTick(object sender, EventArgs e)
        {
            await WcfCallHelper.TestInternetConnection();
        }

        /// <summary>
        /// Hides the image to block repeated taps, clears the notification, waits 200 ms and then
        /// starts or stops depending on Active. On success this method does not show the image
        /// again; Params_OnActiveChanged or the catch block does.
        /// </summary>
        private async void btnActivity_Clicked()
        {
            try
            {
                btnActivity.IsVisible = false;

                App.Notifier.CancelNotification();

                await Task.Delay(200);

                if (Params.Active)
                {
                    await StartController.StopActivityAsync();
                }
                else
                {
                    await StartController.StartActivityAsync();
                }

                SetMissionSelectionVisibility();

                //Reload after
                if (!Params.LoggedIn && Params.NeedReLogin)
                {
                    Params.NeedReLogin = false;
                    await this.Navigation.PushAsync(new AuthenticationPage());
                }
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("btnAcvitivy click failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                EventHandledController.ErrorHandler.SendError(ex);
                btnActivity.IsVisible = true;

                SetMissionSelectionVisibility();
            }
        }

        /// <summary>
        /// Connectivity is rechecked on every tap, and nothing happens offline. The image is
        /// disabled while the evaluation menu is awaited, so a second tap cannot open it again.
        /// </summary>
        private async void btnAnalyses_Clicked()
        {
            try
            {
                Params.InternetWorking = App.ConnectivityChecker.CheckInternetConnection();

                if (Params.InternetWorking)
                {
                    btnAnalyses.IsEnabled = false;
                      await ShowEvaluationMenu();
                    btnAnalyses.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("btnAnalyses click failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                EventHandledController.ErrorHandler.SendError(ex);
                btnAnalyses.IsEnabled = true;
            }
        }

        private void btnPendingJobs_Clicked()
        {
            try
            {
                btnPendingJobs.IsEnabled = false;

                // The loading text is set only when no offline upload is already running.
                if (!Params.IsSendingOffline)
                {
                    Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;
                }

                // Not awaited, so the button is re-enabled as soon as the push has been started.
                this.Navigation.PushAsync(new PendingJobsPage(), false);

                btnPendingJobs.IsEnabled = true;
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("btnPendingJobs click failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                EventHandledController.ErrorHandler.SendError(ex);
            }
        }

        private async void btnAddition_Clicked()
        {
            await OpenAddition(false);
        }

        /// <summary>
        /// Shows the loading overlay, runs the additions page's async initialisation before pushing
        /// it, and then navigates with animation. Failures are logged and reported.
        /// </summary>
        private async Task OpenAddition(bool BDE)
        {
            try
            {
                Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;

                AdditionsPage page = new AdditionsPage(BDE);
                await page.InitAsync();

                await this.Navigation.PushAsync(page, true);
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("OpenAddition failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                EventHandledController.ErrorHandler.SendError(ex);
            }
        }

        /// <summary>
        /// Builds the action sheet from the current permissions and state, then compares the
        /// returned text against each entry's resource text to dispatch. The order of the buttons
        /// follows the order of the checks below.
        /// </summary>
        private async void ShowMenu()
        {
            if(_showingMenu)
            {
                //no multiple touch
                return;
            }

            _showingMenu = true;

            try
            {
                List<string> buttons = new List<string>();

                buttons.Add(BraleTec.Resources.AppResource.Field_Settings);

                if (Params.AdditionsAllowed && Params.Active)
                {
                    buttons.Add(BraleTec.Resources.AppResource.Field_PZE + " " + BraleTec.Resources.AppResource.Field_Addition);
                }

                if (Params.BDEAllowed && Params.Active)
                {
                    buttons.Add(BraleTec.Resources.AppResource.Field_BDE);
                }

                // Connectivity is rechecked only when it is currently believed to work. A false
                // flag stays false here, and recovery comes through Go Online or the retry timer.
                if (Params.InternetWorking)
                {
                    Params.InternetWorking = App.ConnectivityChecker.CheckInternetConnection();
                }

                if (Params.LoggedIn && Params.InternetWorking)
                {
                    buttons.Add(BraleTec.Resources.AppResource.Field_Absences);
                }
                // While ExpensesAllowedLoading is set, the permission is fetched again on each
                // opening. Otherwise the cached value decides.
                if (Params.ExpensesAllowedLoading)
                {
                    Params.ExpensesAllowed = await ExpensesService.ExpensesAllowed();

                    if (Params.ExpensesAllowed)
                    {
                        buttons.Add(BraleTec.Resources.AppResource.Text_ExpensesMenu);
                    }
                }
                else
                {
                    if (Params.ExpensesAllowed)
                    {
                        buttons.Add(BraleTec.Resources.AppResource.Text_ExpensesMenu);
                    }
                }

                if (Params.CurrentRole.UseMissionSelection)
                {
                    buttons.Add(BraleTec.Resources.AppResource.Menu_RefreshMissions);
                }
                if (Params.CurrentRole.UseQrCode)
                {
                    buttons.Add(BraleTec.Resources.AppResource.Menu_RefreshNextMission);
                }



                if (Params.Offline)
                {
                    buttons.Add(BraleTec.Resources.AppResource.Field_GoOnline);
                }

                // Role switching is offered only when inactive, online and holding more than one
                // role.
                if (!Params.Active && Params.Roles.Count() > 1 && !Params.Offline)
                {
                    buttons.Add(BraleTec.Resources.AppResource.Field_ChangeRolle);
                }

                // The label embeds the version build, so the comparison further down rebuilds the
                // same string to match it.
                buttons.Add("Share Log (" + App.UserSettings.GetVersionBuild() + ")");
                buttons.Add(BraleTec.Resources.AppResource.Menu_SendLogToSupport);

                string action = await this.DisplayActionSheet(string.Empty, BraleTec.Resources.AppResource.Field_Cancel, null, buttons.ToArray());

                if (action == BraleTec.Resources.AppResource.Field_Settings)
                {
                    await this.Navigation.PushAsync(new AuthenticationPage());
                }

                if (action == BraleTec.Resources.AppResource.Field_PZE + " " + BraleTec.Resources.AppResource.Field_Addition)
                {
                    await OpenAddition(false);
                }

                if (action == BraleTec.Resources.AppResource.Field_BDE)
                {
                    await this.Navigation.PushAsync(new BDEPage());
                }

                if (action == BraleTec.Resources.AppResource.Field_Absences)
                {
                    Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;

                    AbsencesView page = new AbsencesView();
                    AbsencesViewModel viewModel = new AbsencesViewModel(new AbsencesController(), Session.WSLogin);
                    page.Init(viewModel);
                    await this.Navigation.PushAsync(page, true);
                }

                if (action == BraleTec.Resources.AppResource.Text_ExpensesMenu)
                {
                    Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;

                    // Loads the current calendar month. Example: on any day of March the range
                    // runs from 1 March to 1 April.
                    var expenseInfo = await ExpensesService.LoadUserExpenses(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1));

                    if (expenseInfo != null)
                    {
                        await this.Navigation.PushAsync(new ExpensesListPage(expenseInfo), true);
                    }
                }

                // Retests the connection first and uploads the queued offline actions only if the
                // test left InternetWorking true.
                if (action == BraleTec.Resources.AppResource.Field_GoOnline)
                {
                    await WcfCallHelper.TestInternetConnection();

                    if (Params.InternetWorking)
                    {
                        await OfflineService.UploadAllActionsAsync(StartController);
                    }
                }

                if (action == BraleTec.Resources.AppResource.Field_ChangeRolle)
                {
                    await ShowRoleMenu();
                }

                if (action == BraleTec.Resources.AppResource.Menu_RefreshMissions)
                {
                    Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;

                    // Each refresh branch catches and logs its own failure, and its finally block
                    // clears the loading overlay even on error.
                    try
                    {
                        await StartController.RefreshCurrentMission();

                        SetMissionSelectionVisibility();
                    }
                    catch(Exception ex)
                    {
                        App.UserSettings.WriteProtocol("Menu Refresh missions failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                    }
                    finally
                    {
                        Params.IsLoading = string.Empty;
                    }
                }

                if (action == BraleTec.Resources.AppResource.Menu_RefreshNextMission)
                {
                    Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;

                    try
                    {
                        await StartController.RefreshQrCodeNextMission();

                        SetMissionSelectionVisibility();
                    }
                    catch (Exception ex)
                    {
                        App.UserSettings.WriteProtocol($"Menu Refresh next mission failed. Exception: {ex}");
                    }
                    finally
                    {
                        Params.IsLoading = string.Empty;
                    }
                }

                if (action == "Share Log (" + App.UserSettings.GetVersionBuild() + ")")
                {
                    await ShareService.ShareLogFileLastLines();
                }

                if (action == BraleTec.Resources.AppResource.Menu_SendLogToSupport)
                {
                    await WebLogService.Instance.SendLogToServer();
                }

                // Cleared here and in the catch block, so a failing action does not leave the menu
                // permanently blocked.
                _showingMenu = false;
            }
            catch (Exception ex)
            {
                _showingMenu = false;
                App.UserSettings.WriteProtocol($"ShowMenu failed. Exception: {ex.Message}{Environment.NewLine}InnerException: {ex.InnerException}");
                EventHandledController.ErrorHandler.SendError(ex);
            }
        }

        /// <summary>
        /// Offers every role except the current one. A chosen name is mapped back to its ID, stored
        /// in Params and Session, and then followed by a fresh login with the stored credentials.
        /// </summary>
        protected async Task ShowRoleMenu()
        {
            if (!Params.Roles.Any())
            {
                return;
            }

            string[] RoleItems;

            RoleItems = Params.Roles.Where(p => p.ID != Params.CurrentRoleId).Select(p => p.Name).ToArray();

            try
            {
                string ItemRoleName = await this.DisplayActionSheet(BraleTec.Resources.AppResource.Field_ChangeRolle, BraleTec.Resources.AppResource.Field_Cancel, null, RoleItems);
                // A cancelled or dismissed sheet yields text that matches no role name, so
                // GetRoleID returns -1 and nothing changes.
                int ChooseRoleID = GetRoleID(ItemRoleName);

                if (ChooseRoleID >= 0)
                {
                    Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;

                    Params.CurrentRoleId = ChooseRoleID;
                    Params.CurrentRoleName = ItemRoleName;
                    Session.CurrentRole = Params.CurrentRoleId;

                    //Re-Login
                    await AuthController.Login(App.UserSettings.GetSettings("AppCode"),
                        App.UserSettings.GetSettings("CompanyNr"),
                        App.UserSettings.GetSettings("Initials"),
                        App.UserSettings.GetSettings("Password"));

                    // The overlay is cleared after the re-login, and the catch block also clears
                    // it on failure.
                    Params.IsLoading = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Params.IsLoading = string.Empty;

                App.UserSettings.WriteProtocol("ShowRoleMenu failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                EventHandledController.ErrorHandler.SendError(ex);
            }
        }

        /// <summary>
        /// Returns -1 for an empty name or no match. With duplicate names the last matching role in
        /// Params.Roles wins, because the loop keeps overwriting RoleID.
        /// </summary>
        private int GetRoleID(string ItemRoleName)
        {
            int RoleID = -1;

            if (ItemRoleName != string.Empty)
            {
                foreach (var item in Params.Roles)
                {
                    if (item.Name == ItemRoleName)
                        RoleID = item.ID;
                }
            }

            return RoleID;
        }

        /// <summary>
        /// Without location permission it opens the app's settings screen. With permission it
        /// requests a position, stores the success flag and, on failure, shows one of three
        /// messages chosen by the result code.
        /// </summary>
        private async void GPSWarning()
        {

            var hasPermission = await PermissionsService.LocationGranted();

            if (hasPermission)
            {
                GpsLookupResult result = await App.GPSLocator.GetCurrentPosition();

                Params.GPSWorking = result.Success;

                if (!result.Success)
                {
                    switch (result.ResultCode)
                    {
                        case GPSResult.ResultCode.LocationDisabled:

                            App.Notifier.Notify(BraleTec.Resources.AppResource.Field_Warning, BraleTec.Resources.AppResource.Error_EnableLocationServices, NotificationType.Information);
                            break;

                        case GPSResult.ResultCode.LocationWhenInUseNotGranted:

                            App.Notifier.Notify(BraleTec.Resources.AppResource.Field_Warning, BraleTec.Resources.AppResource.Error_LocationPermissions, NotificationType.Information);
                            break;

                        // Four different failure codes share one generic GPS-service message.
                        // Codes not listed in the switch produce no notification.
                        case GPSResult.ResultCode.Unknown:
                        case GPSResult.ResultCode.ZeroPosition:
                        case GPSResult.ResultCode.PositionNotReceived:
                        case GPSResult.ResultCode.Error:

                            App.Notifier.Notify(BraleTec.Resources.AppResource.Field_Warning, BraleTec.Resources.AppResource.Error_GPSService, NotificationType.Information);
                            break;
                    }
                }
            }
            else
            {
                AppInfo.ShowSettingsUI();
            }
        }

        /// <summary>
        /// Shows an information notification about the missing internet connection; the tap does
        /// not start a connectivity recheck.
        /// </summary>
        private void InternetWarning()
        {
            App.Notifier.Notify(BraleTec.Resources.AppResource.Field_Warning, BraleTec.Resources.AppResource.Error_Internet, NotificationType.Information);
        }
    }
}

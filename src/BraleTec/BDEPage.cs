/*
 * Shows the page for booking work activities. Two pickers offer the work codes and commission
 * numbers held in Params, and an optional time picker gives a manual end time. A large tappable
 * image starts or ends the booking through BDEPageController. The page talks to the rest of the
 * app through the Parameters and MissionObject singletons: it writes the selected code and number
 * into Params, and it reacts to their change events by switching images, labels, toolbar warnings
 * and picker states. Each picker line is code, a space and text, and two dictionaries map the line
 * back to its code, so selection, restore and occurrence counting all rely on that format.
 */
using BraleTec.Control;
using BraleTec.Model;
using BraleTec.Resources;
using BraleTec.ViewModels;
using BraleTec.View;
using BraleTec.Services;
using ServiceReference1;
using Acr.UserDialogs;
using CommunityToolkit.Maui.Core;
using App = BraleTec.App;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace BraleTec
{
    /// <summary>
    /// The constructor builds every control in code and wires it to Params and Mission events. The
    /// rest of the class is handlers that keep those controls in step with the shared state.
    /// </summary>
    public class BDEPage : StartBDECommon
    {
        #region UI Control Fields
        /// <summary>
        /// Hidden while a booking request runs. Params_OnBDEActiveChanged, OnAppearing or the catch
        /// of a failed click shows it again.
        /// </summary>
        public Image btnActivity;
        /// <summary>
        /// lblTop shows the mission address and lblUnder the estimated end time or the annotation.
        /// lblMode and lblRole sit near the bottom edge, and lblWork, lblCommission and lblTime
        /// head the form fields.
        /// </summary>
        Label lblUnder, lblTop, lblWork, lblCommission, lblTime, lblMode, lblRole;
        public Label lblOffline;
        Picker fldWork;
        Picker fldCommission;
        TimePicker fldTime;
        ToolbarItem MenuItem;
        /// <summary>
        /// Not in the toolbar at start. Params_OnInternetChanged and OnAppearing add it when the
        /// connection is lost.
        /// </summary>
        ToolbarItem WarningInternet;
        /// <summary>
        /// Added by Params_OnGPSChanged when GPS stops working, and removed when it works again.
        /// </summary>
        ToolbarItem  WarningGPS;
        Image btnAnalyses, btnAdditionBDE;
        Image btnPendingJobs;
        /// <summary>
        /// One-shot timer: OnAppearing starts it, and its first tick stops it after re-applying
        /// BDEActive.
        /// </summary>
        Model.Timer ReloadBDEActiveTimer;
        /// <summary>
        /// Runs only while GPS is reported as not working; each tick asks BDEPageController to
        /// check GPS again.
        /// </summary>
        Model.Timer RetryGPSTimer;
        #endregion

        #region Fields
        /// <summary>
        /// Performs the actual start, stop, come and go bookings, and the GPS checks, for this
        /// page.
        /// </summary>
        BDEPageController BDEController;
        AuthenticationController AuthController;
        AdditionsController AddController;
        /// <summary>
        /// Params, Mission and Session are app-wide singletons. Values written here, such as
        /// BDEWorkCode, are read by the controllers and by other pages.
        /// </summary>
        Parameters Params;
        MissionObject Mission;
        SessionObject Session;
        private RelativeLayout RelLayout;
        /// <summary>
        /// Joins code and text in every picker line. SetWorkField, SetCommissionField and the
        /// occurrence counters match on it, so all of them must use the same separator.
        /// </summary>
        private const string SEPARATOR = " ";
        /// <summary>
        /// Maps each picker line, such as "12 Paint", back to its work code "12". It is rebuilt by
        /// SetWorkAndCommission.
        /// </summary>
        private Dictionary<string, string> WorkDictionary;
        /// <summary>
        /// Maps each commission picker line back to its commission number, in the same way as
        /// WorkDictionary.
        /// </summary>
        private Dictionary<string, string> CommisssionDictionary;
        #endregion

        #region Constructors
        /// <summary>
        /// Any exception during setup lands in the catch below, which logs and reports it. The page
        /// may then be only partly built.
        /// </summary>
        public BDEPage() : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
        {
            try
            {
                #region Events
                // The singletons are fetched before the subscriptions, because every handler below
                // reads them.
                Params = Parameters.Instance;
                Mission = MissionObject.Instance;
                Session = SessionObject.Instance;

                // Each of these Params events drives one handler in the Params Changes region.
                // Together they keep buttons, labels and toolbar warnings matched to connectivity,
                // GPS, login and booking state.
                Params.OnInternetChanged += Params_OnInternetChanged;
                Params.OnGPSChanged += Params_OnGPSChanged;
                Params.OnBDEActiveChanged += Params_OnBDEActiveChanged;
                Params.OnLoggedInChanged += Params_OnLoggedInChanged;
                Params.OnAnalysesAllowedChanged += Params_OnAnalysesAllowedChanged;
                Params.OnIsLoadingChanged += Params_OnIsLoadingChanged;
                Params.OnPendingJobsChanged += Params_OnPendingJobsChanged;
                Params.OnOfflineChanged += Params_OnOfflineJobsChanged;

                // Mission changes update the address label, the end-time label and the visibility
                // of the addition button.
                Mission.OnGoTimeChanged += Mission_OnGoTimeChanged;
                Mission.OnGenAdressChanged += Mission_OnGenAdressChanged;
                Mission.OnBDECommentChanged += Mission_OnBDECommentChanged;
                Mission.OnBDEPictureListChanged += Mission_OnBDEPictureListChanged;

                // Both timers are created here but started elsewhere: the GPS timer on GPS loss,
                // the reload timer in OnAppearing.
                RetryGPSTimer = new Model.Timer();
                RetryGPSTimer.OnTick += RetryGPSTimer_OnTick;
                ReloadBDEActiveTimer = new Model.Timer();
                ReloadBDEActiveTimer.OnTick += ReloadBDEActiveTimer_OnTick;

                #endregion

                // BDEPageController and AuthenticationController receive this page.
                BDEController = new BDEPageController(this);
                AuthController = new AuthenticationController(this);
                // Used in this file only to start the pending-jobs check in
                // Params_OnPendingJobsChanged.
                AddController = new AdditionsController(null, true);

                Title = AppResource.Field_BDE;

                BackgroundImageSource = ImageSource.FromFile("background_blue.png");

                // Small pin image at the bottom left that opens the BDE additions page.
                btnAdditionBDE = new Image()
                {
                    Source = ImageSource.FromFile("pin.png"),
                    WidthRequest = 40,
                    HeightRequest = 40,
                    IsVisible = false,
                };
                btnAdditionBDE.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnAdditionBDE_Clicked) });
                // The visibility follows the mission's comment and picture list. The two Mission
                // handlers and OnAppearing recompute it whenever either changes.
                btnAdditionBDE.IsVisible = AdditionButtonVisible(Mission.BDEComment, Mission.BDEPictureList);

                // The image is chosen from the current BDEActive state and swapped by
                // Params_OnBDEActiveChanged. Like the other buttons, it is an Image with a tap
                // recognizer.
                btnActivity = new Image()
                {
                    Source = GetActivityButtonString((int)Params.BDEActive),
                    WidthRequest = 200,
                    HeightRequest = 200,
                    IsVisible = false,
                };
                btnActivity.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnActivity_Clicked) });

                btnAnalyses = new Image()
                {
                    Source = ImageSource.FromFile("analyses.png"),
                    IsVisible = true,
                };
                btnAnalyses.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnAnalyses_Clicked) });

                // Shown only when pending jobs exist and the user is logged in, as set by
                // Params_OnPendingJobsChanged.
                btnPendingJobs = new Image()
                {
                    Source = ImageSource.FromFile("server_warning.png"),
                    IsVisible = false,
                };
                btnPendingJobs.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnPendingJobs_Clicked) });

                lblUnder = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DefaultView.FontColor,
                    FontSize = DefaultView.HeaderSize,
                    FontAttributes = DefaultView.HeaderAttributes
                };

                lblTop = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = DefaultView.FontColor,
                    FontSize = DefaultView.TextSize,
                    FontAttributes = DefaultView.HeaderAttributes
                };

                lblWork = new Label
                {
                    Text = AppResource.Field_Work,
                    TextColor = DefaultView.FontColor
                };

                lblCommission = new Label
                {
                    Text = AppResource.Field_Commission,
                    TextColor = DefaultView.FontColor
                };

                // The time label and time picker appear only when manual time editing is allowed.
                lblTime = new Label
                {
                    Text = AppResource.Field_Time,
                    TextColor = DefaultView.FontColor,
                    IsVisible = Params.BDETimeEditAllowed
                };

                lblOffline = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = DefaultView.FontColor,
                    FontSize = DefaultView.TextSize,
                    FontAttributes = DefaultView.HeaderAttributes,
                    IsVisible = false,
                    Text = AppResource.Text_OfflineMode
                };

                // The text and visibility are set in OnAppearing from Params.Mode; the label stays
                // hidden in the default mode.
                lblMode = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = DefaultView.FontColor,
                    FontSize = DefaultView.TextSize,
                    FontAttributes = DefaultView.HeaderAttributes,
                    IsVisible = false,
                };

                lblRole = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = DefaultView.FontColor,
                    FontSize = DefaultView.TextSize,
                    FontAttributes = DefaultView.HeaderAttributes,
                    IsVisible = true
                };
              
                fldWork = new Picker
                {
                };

                fldWork.Title = AppResource.Field_Work;
                fldWork.IsVisible = true;
                // In the Ende state all three inputs are locked, so the selection cannot change
                // while that state lasts. Params_OnBDEActiveChanged keeps these flags current.
                fldWork.IsEnabled = !(Params.BDEActive == Parameters.ActiveState.Ende);
                fldWork.TextColor = Colors.White;

                // Cleared before the pickers are filled, so an empty work list leaves the code
                // empty rather than holding a stale value.
                Params.BDEWorkCode = "";

                fldCommission = new Picker
                {
                    Title = AppResource.Field_Commission
                };

                fldCommission.IsVisible = true;
                fldCommission.IsEnabled = !(Params.BDEActive == Parameters.ActiveState.Ende);
                fldCommission.TextColor = Colors.White;

                // The same reset for the commission number; the picker's first selection fills it
                // in again.
                Params.BDECommissionNumber = "";

                // TimeSpan.Zero means "no manual time". Any other value makes the activity tap
                // book a start at midnight and a stop at midnight plus this time. A chosen time of
                // exactly 00:00 is therefore treated as no time.
                fldTime = new TimePicker
                {
                    Time = TimeSpan.Zero,
                    Format = "HH:mm",
                    IsEnabled = !(Params.BDEActive == Parameters.ActiveState.Ende),
                    IsVisible = Params.BDETimeEditAllowed,
                    TextColor = Colors.White
                };

                // Only changes of the Time property count. Every change runs ChangedTime, which
                // switches BDEActive between Start and Speichern.
                fldTime.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                    {
                        ChangedTime();
                    }
                };

                // Attached before SetWorkAndCommission runs, so that method's initial selection of
                // index 0 already writes the commission number into Params.
                fldCommission.SelectedIndexChanged += (sender, args) =>
                { 
                    if (fldCommission.Items.Count > 0)
                    {
                        GetCommissionFromField();
                    }
                };

                // Attached before the pickers are filled for the same reason, so the first work
                // line's code reaches Params.BDEWorkCode.
                fldWork.SelectedIndexChanged += (sender, args) =>
                {
                    if (fldWork.Items.Count > 0)
                    {
                        GetWorkFromField();
                    }
                };

                // Restores the previously used work and commission once and then clears them, so
                // the restore does not repeat. The pickers are filled first, so the restore selects
                // in them; with none to restore (null or "") they keep their first items.
                SetWorkAndCommission();
                if (!string.IsNullOrEmpty(Params.BDELastWorkCode) || !string.IsNullOrEmpty(Params.BDELastCommissionNumber))
                {
                    SetWorkField(Params.BDELastWorkCode);
                    SetCommissionField(Params.BDELastCommissionNumber);
                    Params.BDELastCommissionNumber = "";
                    Params.BDELastWorkCode = "";
                    Params.IsOpenBDE = false;
                }

                // RelativeLayout constraints receive the parent and measure children against the
                // layout's own current size. Positions are therefore recomputed from live
                // measurements on each layout pass.
                RelLayout = new RelativeLayout();

                // Only the x coordinate is constrained, so the label sits at the top edge, centred
                // horizontally.
                RelLayout.Children.Add(lblTop,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width - lblTop.Measure(RelLayout.Width, RelLayout.Height).Width) / 2;
                    }));

                // Centred horizontally and pinned to the bottom edge by subtracting its measured
                // height from the parent height.
                RelLayout.Children.Add(lblUnder,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width - lblUnder.Measure(RelLayout.Width, RelLayout.Height).Width) / 2;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - lblUnder.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                // The bottom-right corner: the parent size minus the image's measured size on both
                // axes.
                RelLayout.Children.Add(btnAnalyses,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width - btnAnalyses.Measure(RelLayout.Width, RelLayout.Height).Width;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - btnAnalyses.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                // The bottom-left corner: x is 0 and y is the parent height minus the image
                // height.
                RelLayout.Children.Add(btnAdditionBDE,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - btnAdditionBDE.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));
                
                // The form stacks down from the top. Each item's y is the sum of the measured
                // heights above it, so a change in one height moves everything below it.
                RelLayout.Children.Add(lblWork,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }));

                // The picker spans the full parent width, directly under the work label.
                RelLayout.Children.Add(fldWork,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return lblWork.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width;
                    }));

                RelLayout.Children.Add(lblCommission,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return lblWork.Measure(RelLayout.Width, RelLayout.Height).Height + fldWork.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                RelLayout.Children.Add(fldCommission,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // Work label, work picker and commission label are stacked above the
                        // commission picker, which again takes the full width.
                        return lblWork.Measure(RelLayout.Width, RelLayout.Height).Height + fldWork.Measure(RelLayout.Width, RelLayout.Height).Height
                        + lblCommission.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width;
                    }));

                RelLayout.Children.Add(lblTime,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // Four heights are summed. With labels 20 high and pickers 40 high, the
                        // time label lands at 20+40+20+40 = 120.
                        return lblWork.Measure(RelLayout.Width, RelLayout.Height).Height + fldWork.Measure(RelLayout.Width, RelLayout.Height).Height
                        + lblCommission.Measure(RelLayout.Width, RelLayout.Height).Height + fldCommission.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                RelLayout.Children.Add(lblMode,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width - lblMode.Measure(RelLayout.Width, RelLayout.Height).Width) / 2;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // Two label heights above the bottom, so the mode label sits just above
                        // the bottom row. The role label below uses three heights to stack above
                        // it.
                        return parent.Height - 2 * lblMode.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                RelLayout.Children.Add(lblRole,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width - lblRole.Measure(RelLayout.Width, RelLayout.Height).Width) / 2;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - 3 * lblRole.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                RelLayout.Children.Add(lblOffline,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width - lblOffline.Measure(RelLayout.Width, RelLayout.Height).Width) / 2;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // The same centred, bottom-pinned position as lblUnder, so the two labels
                        // share that spot.
                        return parent.Height - lblOffline.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                RelLayout.Children.Add(fldTime,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // Android alone gets a left inset for the time picker; other platforms
                        // start at 0.
                        return DeviceInfo.Platform == DevicePlatform.Android ? DefaultView.LeftPadding : 0;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return lblWork.Measure(RelLayout.Width, RelLayout.Height).Height + fldWork.Measure(RelLayout.Width, RelLayout.Height).Height +
                        lblCommission.Measure(RelLayout.Width, RelLayout.Height).Height + fldCommission.Measure(RelLayout.Width, RelLayout.Height).Height +
                        lblTime.Measure(RelLayout.Width, RelLayout.Height).Height;
                    }));

                RelLayout.Children.Add(btnPendingJobs,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // Placed in the top-right corner. The offset uses btnAnalyses' width, so
                        // both right-edge buttons line up.
                        return parent.Width - btnAnalyses.Measure(RelLayout.Width, RelLayout.Height).Width;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return 0;
                    }));

                RelLayout.Children.Add(btnActivity,
                    xConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width - btnActivity.Measure(RelLayout.Width, RelLayout.Height).Width) / 2;
                    }),
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // The button is centred vertically unless that would overlap the
                        // commission picker, in which case it sits 5 below the picker. Example:
                        // parent height 500 and button height 200 give halfHeight 150. If the
                        // picker ends at 180, the y is 185.
                        double halfHeight = (parent.Height - btnActivity.Measure(RelLayout.Width, RelLayout.Height).Height) / 2;
                        double downside = fldCommission.Y + fldCommission.Measure(RelLayout.Width, RelLayout.Height).Height;

                        if (halfHeight < downside)
                        {
                            return fldCommission.Y + fldCommission.Measure(RelLayout.Width, RelLayout.Height).Height + 5;
                        }
                        else
                        {
                            return halfHeight;
                        }
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // The size is the parent height minus twice the current Y, capped at 200.
                        // Otherwise it is the room below the commission picker, capped again.
                        // Example: height 700 and Y 250 give 200. Height 500, Y 200 and the picker
                        // ending at 150 give 100 first, then 350, capped to 200.
                        double downside = parent.Height - 2 * btnActivity.Y;

                        if (downside >= 200)
                        {
                            downside = 200;
                        }
                        else
                        {
                            downside = parent.Height - (fldCommission.Y + fldCommission.Measure(RelLayout.Width, RelLayout.Height).Height);

                            if (downside >= 200)
                            {
                                downside = 200;
                            }
                        }
                        return downside;
                    }),
                     widthConstraint: Constraint.RelativeToParent((parent) =>
                     {
                         // Computed exactly like the height, so the activity image stays square.
                         double downside = parent.Height - 2 * btnActivity.Y;

                         if (downside >= 200)
                         {
                             downside = 200;
                         }
                         else
                         {
                             downside = parent.Height - (fldCommission.Y + fldCommission.Measure(RelLayout.Width, RelLayout.Height).Height);

                             if (downside >= 200)
                             {
                                 downside = 200;
                             }
                         }
                         return downside;
                     })
                    );

                // The layout is forced right after Content is set, so the constraint functions run
                // against the assigned page.
                Content = RelLayout;
                ForceLayout();

                // The warning items are built here but only added by the connectivity and GPS
                // handlers. Their commands show a notification or a GPS check.
                WarningInternet = new ToolbarItem()
                {
                    IconImageSource = ImageSource.FromFile("warning_internet.png"),
                    Command = new Command(InternetWarning)
                };

                WarningGPS = new ToolbarItem()
                {
                    IconImageSource = ImageSource.FromFile("warning_gps.png"),
                    Command = new Command(GPSWarning)
                };

                MenuItem = new ToolbarItem()
                {
                    IconImageSource = ImageSource.FromFile("menu.png"),
                    Command = new Command(ShowMenu)
                };

                // At start the toolbar holds only the menu. The handlers that add warnings remove
                // and re-add MenuItem so that it stays last.
                ToolbarItems.Add(MenuItem);

               
                // Shown at construction. Params_OnBDEActiveChanged hides it in the Ende state, and
                // OnAppearing shows it again.
                NavigationPage.SetHasBackButton(this, true);

            }
            catch (Exception e)
            {
                // The protocol line includes the message and the inner exception before the error
                // is passed to the shared handler.
                App.UserSettings.WriteProtocol("BDEPage initialization failed. Exception: " + e.Message + Environment.NewLine + "InnerException: " + e.InnerException);
                EventHandledController.ErrorHandler.SendError(e);
            }
        }
        #endregion
    

        #region Events
        /// <summary>
        /// Books the selected work and commission. With a manual time it books a start and a stop
        /// in one go; otherwise it books come or go depending on BDEActive.
        /// </summary>
        async void btnActivity_Clicked()
        {
            try
            {
                // Hidden to block a second tap while a request is in progress. It reappears
                // through Params_OnBDEActiveChanged or the catch below.
                btnActivity.IsVisible = false;

                // Reads both pickers again so Params holds the current selection before any
                // booking call uses it.
                GetWorkFromField();
                GetCommissionFromField();

                if (fldTime.Time != TimeSpan.Zero)
                {
                    // Builds midnight of today. Example: a picked time of 08:30 books a start at
                    // 00:00 today and a stop at 08:30 today.
                    var DateNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    var GoDateTime = DateNow + fldTime.Time;

                    await BDEController.StartActivity(DateNow);

                    // The stop is booked only when the start succeeded, and only then are the
                    // occurrence counts raised.
                    if (BDEController.ComeBDEResult)
                    {
                        await BDEController.StopActivity(GoDateTime);
                        AddCommissionOccurrence();
                        AddWorkOccurrence();
                    }

                    // Resetting to zero raises the Time change, and ChangedTime then sets
                    // BDEActive back to Start. The early return skips the re-login check.
                    fldTime.Time = TimeSpan.Zero;
                    return;
                }
                else
                {
                    // In the Ende state a tap books "go"; in any other state it books "come" and
                    // counts the chosen work and commission.
                    if (Params.BDEActive == Parameters.ActiveState.Ende)
                    {
                        await BDEController.GoBDESync(DateTime.Now);
                    }
                    else
                    {
                        await BDEController.ComeBDESync(DateTime.Now);

                        AddCommissionOccurrence();
                        AddWorkOccurrence();
                    }
                }
                
                // After a come or go booking that left the user logged out with NeedReLogin set,
                // the flag is cleared first so the login page opens only once.
                if(!Params.LoggedIn && Params.NeedReLogin)
                {
                    Params.NeedReLogin = false;
                    await Navigation.PushAsync(new AuthenticationPage(), true);
                }

            }
            catch (Exception e)
            {
                App.UserSettings.WriteProtocol("btnActivity click BDE failed. Exception: " + e.Message + Environment.NewLine + "InnerException: " + e.InnerException);
                EventHandledController.ErrorHandler.SendError(e);
                // Shown again on failure, so the user can retry.
                btnActivity.IsVisible = true;
            }
        }

        async void btnAnalyses_Clicked()
        {
            try
            {
                // Re-checks connectivity on every tap. Writing InternetWorking can also update the
                // toolbar warning through Params_OnInternetChanged.
                Params.InternetWorking = App.ConnectivityChecker.CheckInternetConnection();

                if (Params.InternetWorking)
                {
                    // Disabled during the menu so repeated taps do not open it twice. If
                    // ShowEvaluationMenu throws, the catch enables it again.
                    btnAnalyses.IsEnabled = false;
                    await ShowEvaluationMenu();
                    btnAnalyses.IsEnabled = true;
                }
            }
            catch (Exception e)
            {
                App.UserSettings.WriteProtocol("btnAnalyses click BDE failed. Exception: " + e.Message + Environment.NewLine + "InnerException: " + e.InnerException);
                EventHandledController.ErrorHandler.SendError(e);
                btnAnalyses.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens the additions page in BDE mode; OpenAddition handles the loading text and any
        /// errors.
        /// </summary>
        async void btnAdditionBDE_Clicked()
        {
            await OpenAddition(true);
        }

        void btnPendingJobs_Clicked()
        {
            try
            {
                btnPendingJobs.IsEnabled = false;
                Params.IsLoading = AppResource.Field_Loading;
                // PushAsync is not awaited, so the button is enabled again as soon as the push has
                // started.
                Navigation.PushAsync(new PendingJobsPage(), false);
                btnPendingJobs.IsEnabled = true;
            }
            catch (Exception e)
            {
                App.UserSettings.WriteProtocol("btnPendingJobs click failed. Exception: " + e.Message + Environment.NewLine + "InnerException: " + e.InnerException);
                EventHandledController.ErrorHandler.SendError(e);

            }
        }
        #endregion

        #region Params Changes

        /// <summary>
        /// The work is posted to the main thread because the button is a UI element.
        /// </summary>
        private void Params_OnPendingJobsChanged(bool value)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The button shows only when jobs are pending and a user is logged in; a
                // logged-out user never sees it.
                btnPendingJobs.IsVisible = value && Params.LoggedIn;

                if (value)
                {
                    // The pending-jobs check timer starts only when the flag turns true; a false
                    // value just hides the button.
                    await AddController.CheckPendingJobsTimerStart();
                }
            });
        }

        /// <summary>
        /// Both conditions are needed: analyses must be allowed and the user logged in.
        /// </summary>
        private void Params_OnAnalysesAllowedChanged(bool value)
        {
            btnAnalyses.IsVisible = value && Params.LoggedIn;
        }

        private void Params_OnLoggedInChanged(bool value)
        {
            // Follows the login state alone, without checking AnalysesAllowed. lblTop is hidden on
            // logout too.
            btnAnalyses.IsVisible = value;
            lblTop.IsVisible = value;
        }

        private void Params_OnBDEActiveChanged(Parameters.ActiveState value)
        {
            try
            {
                // Each state has its own activity image. Ende shows address and end-time labels;
                // Start and Speichern show the annotation in lblUnder instead.
                switch (value)
                {
                    case Parameters.ActiveState.Ende:
                        btnActivity.Source = ImageSource.FromFile(GetActivityButtonString((int)Parameters.ActiveState.Ende));
                        // The address is shown only when it is non-empty and the internet works.
                        lblTop.IsVisible = (!string.IsNullOrEmpty(Mission.GenAdress)) && Params.InternetWorking;
                        lblUnder.IsVisible = (Mission.GoTime != null);
                        // The Mission handlers are called directly so that the label texts are
                        // refreshed even though no Mission value changed.
                        Mission_OnGenAdressChanged(Mission.GenAdress);
                        Mission_OnGoTimeChanged(Mission.GoTime);
                        break;
                    case Parameters.ActiveState.Start:
                        btnActivity.Source = ImageSource.FromFile(GetActivityButtonString((int)Parameters.ActiveState.Start));
                        lblTop.IsVisible = false;
                        // Start and Speichern differ only in the image; with an empty annotation
                        // lblUnder is hidden.
                        lblUnder.IsVisible = (!string.IsNullOrEmpty(Params.Annotation));
                        lblUnder.Text = Params.Annotation;
                        break;
                    case Parameters.ActiveState.Speichern:
                        btnActivity.Source = ImageSource.FromFile(GetActivityButtonString((int)Parameters.ActiveState.Speichern));
                        lblTop.IsVisible = false;
                        lblUnder.IsVisible = (!string.IsNullOrEmpty(Params.Annotation));
                        lblUnder.Text = Params.Annotation;
                        break;
                }

                // Reads Params.BDEActive rather than value. In the Ende state all three inputs
                // lock; in any other state they unlock.
                fldWork.IsEnabled = !(Params.BDEActive == Parameters.ActiveState.Ende);
                fldCommission.IsEnabled = !(Params.BDEActive == Parameters.ActiveState.Ende);
                fldTime.IsEnabled = !(Params.BDEActive == Parameters.ActiveState.Ende);

                // Shows the activity button again after a booking or a state refresh hid it.
                btnActivity.IsVisible = true;
            }
            catch (Exception e)
            {
                App.UserSettings.WriteProtocol("Active changed event BDE failed. Exception: " + e.Message + Environment.NewLine + "InnerException: " + e.InnerException);
                EventHandledController.ErrorHandler.SendError(e);
                btnActivity.IsVisible = true;
            }

            // Outside the try, so the back-button state is set even when the code above threw. In
            // the Ende state it is hidden, matching OnBackButtonPressed.
            NavigationPage.SetHasBackButton(this, !(Params.BDEActive == Parameters.ActiveState.Ende));
        }

        private void Params_OnGPSChanged(bool value)
        {
            if(!value)
            {               
                // Removing the menu before adding the warning and re-adding it after keeps the
                // menu item last in the toolbar.
                ToolbarItems.Remove(MenuItem);

                // The Contains check avoids a second warning icon when GPS loss is reported twice.
                if (!ToolbarItems.Contains(WarningGPS))
                {
                    ToolbarItems.Add(WarningGPS);
                }

                ToolbarItems.Add(MenuItem);

                // The retry timer starts only if not already running, so repeated GPS-loss events
                // do not restart it.
                if (!RetryGPSTimer.IsRunning)
                {
                    RetryGPSTimer.Start(10);
                }
            }
            else
            {
                // When GPS works again the warning goes away and the retries stop.
                ToolbarItems.Remove(WarningGPS);
                RetryGPSTimer.Stop();
            }
        }

        private void Params_OnInternetChanged(bool value)
        {
            App.UserSettings.WriteProtocol("Internet Working = " + value.ToString());
            // Analyses need both connectivity and permission, so losing the connection hides the
            // button.
            btnAnalyses.IsVisible = value && Params.AnalysesAllowed;

            if (!value)
            {
                // Losing the connection switches the app into offline mode. That can log the user
                // out through Params_OnOfflineJobsChanged.
                Params.Offline = true;
                ToolbarItems.Remove(MenuItem);

                if (!ToolbarItems.Contains(WarningInternet))
                {
                    ToolbarItems.Add(WarningInternet);
                }

                ToolbarItems.Add(MenuItem);
            }
            else
            {
                // Regaining the connection removes the warning but leaves Params.Offline
                // unchanged. The menu is still re-added last.
                ToolbarItems.Remove(MenuItem);

                if (ToolbarItems.Contains(WarningInternet))
                {
                    ToolbarItems.Remove(WarningInternet);
                }

                ToolbarItems.Add(MenuItem);
            }
        }

        private void Params_OnOfflineJobsChanged(bool value)
        {
            App.UserSettings.WriteProtocol("Offline Modus = " + value.ToString());
            btnAnalyses.IsVisible = !value;
            lblOffline.IsVisible = value;

            // Entering offline mode clears LoggedIn, which in turn hides analyses and the address
            // label through Params_OnLoggedInChanged.
            if(value)
            {
                Params.LoggedIn = false;
            }
        }

        private void Params_OnIsLoadingChanged(string text)
        {     
            // Any dialog already shown is hidden before the new one is shown, so a new text
            // replaces the old one. A null or empty text just hides the dialog.
            if (!string.IsNullOrEmpty(text))
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.ShowLoading(text, Acr.UserDialogs.MaskType.Black);
            }
            else
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion

        #region Mission Properties
        /// <summary>
        /// The mission's address is shown in lblTop.
        /// </summary>
        private void Mission_OnGenAdressChanged(string value)
        {
            lblTop.Text = value;
        }

        private void Mission_OnGoTimeChanged(string value)
        {
            // A null end time leaves lblUnder's current text unchanged.
            if (value != null)
            {
                lblUnder.Text = AppResource.Text_EstimatedEndtime + ": " + value;
            }
        }

        /// <summary>
        /// Re-evaluates the addition button with the new comment and the current picture list.
        /// </summary>
        private void Mission_OnBDECommentChanged(string value)
        {
            btnAdditionBDE.IsVisible = AdditionButtonVisible(value, Mission.BDEPictureList);
        }

        /// <summary>
        /// Re-evaluates the addition button with the current comment and the new picture list.
        /// </summary>
        private void Mission_OnBDEPictureListChanged(List<string> value)
        {
            btnAdditionBDE.IsVisible = AdditionButtonVisible(Mission.BDEComment, value);
        }
        #endregion

        #region Timer Events
        /// <summary>
        /// Runs on every tick while GPS is not working. If the check restores GPS,
        /// Params_OnGPSChanged stops this timer.
        /// </summary>
        private async void RetryGPSTimer_OnTick(object sender, EventArgs e)
        {
            await BDEController.CheckGPS();
        }

        private void ReloadBDEActiveTimer_OnTick(object sender, EventArgs e)
        {
            // The self-assignment goes through the BDEActive setter. If that raises
            // OnBDEActiveChanged, the button image, labels, input locks and back button are
            // re-applied when the page appears.
            Params.BDEActive = Params.BDEActive;
            // Stopped after its first tick, so the refresh happens once per OnAppearing.
            ReloadBDEActiveTimer.Stop();
        }
        #endregion

        #region Changed TimePicker
        private void ChangedTime()
        {
            // A zero time means a normal booking, shown as Start. Any other time switches to
            // Speichern, whose tap books start and stop.
            if (fldTime.Time == TimeSpan.Zero)
            {
                Params.BDEActive = Parameters.ActiveState.Start;
            }
            else
            {
                Params.BDEActive = Parameters.ActiveState.Speichern;
            }
        }
        #endregion

        #region UI
        
        /// <summary>
        /// The argument picks the additions mode: true for BDE, false for PZE.
        /// </summary>
        async Task OpenAddition(bool BDE)
        {
            try
            {
                // The loading dialog is shown first, then there is a 500 ms wait before the page
                // is built.
                Params.IsLoading = AppResource.Field_Loading;
                await Task.Delay(500);

                var page = new AdditionsPage(BDE);
                // The page is initialised before it is pushed, so it appears with its data already
                // loaded.
                await page.InitAsync();
                await Navigation.PushAsync(page, true);
            }
            catch (Exception e)
            {
                App.UserSettings.WriteProtocol("OpenAddition failed. Exception: " + e.Message + Environment.NewLine + "InnerException: " + e.InnerException);
                EventHandledController.ErrorHandler.SendError(e);
            }
        }

        /// <summary>
        /// Builds the action sheet's entries from the current flags and compares the chosen text
        /// with the same resource strings to decide what to do.
        /// </summary>
        async void ShowMenu()
        {
            List<string> options = new List<string>();
            options.Add(AppResource.Field_Settings);

            // In the Start state only the PZE addition is offered; in any other state the BDE
            // addition is offered too.
            if (Params.AdditionsAllowed)
            {
                if (Params.BDEActive == Parameters.ActiveState.Start)
                {
                    options.Add(AppResource.Field_PZE + " " + AppResource.Field_Addition);
                }
                else
                {
                    options.Add(AppResource.Field_PZE + " " + AppResource.Field_Addition);
                    options.Add(AppResource.Field_BDE + " " + AppResource.Field_Addition);
                }
            }

            if (Params.LoggedIn)
            {
                options.Add(AppResource.Field_Absences);
            }

            // Offered only in offline mode; choosing it re-runs the connectivity check.
            if(Params.Offline)
            {
                options.Add(AppResource.Field_GoOnline);
            }

            try
            {
                // The title is empty and there is no destructive button. Cancel or dismissal
                // matches none of the branches below.
                var action = await DisplayActionSheet("", AppResource.Field_Cancel, null, options.ToArray());
                if (action == AppResource.Field_Settings)
                {
                    await Navigation.PushAsync(new AuthenticationPage(), true);
                }
                if (action == AppResource.Field_PZE + " " + AppResource.Field_Addition)
                {
                    await OpenAddition(false);
                }
                if (action == AppResource.Field_BDE + " " + AppResource.Field_Addition)
                {
                    await OpenAddition(true);
                }
                if (action == AppResource.Field_PZE)
                {
                    await Navigation.PushAsync(new PZEPage(), true);
                }
                if (action == AppResource.Field_Absences)
                {
                    // The loading text is shown before the absences view and its view model are
                    // built with the session's login.
                    Params.IsLoading = AppResource.Field_Loading;
                    var view = new AbsencesView();
                    var vm = new AbsencesViewModel(new AbsencesController(), Session.WSLogin);
                    view.Init(vm);
                    await Navigation.PushAsync(view, true);
                }
                if (action == AppResource.Field_GoOnline)
                {
                    // Writing the result into InternetWorking drives Params_OnInternetChanged,
                    // which removes the warning when the connection is back.
                    Params.InternetWorking = App.ConnectivityChecker.CheckInternetConnection();
                }
            }
            catch (Exception e)
            {
                App.UserSettings.WriteProtocol("ShowMenu BDE failed. Exception: " + e.Message + Environment.NewLine + "InnerException: " + e.InnerException);
                EventHandledController.ErrorHandler.SendError(e);
            }
        }
        #endregion

        #region Get Values

        /// <summary>
        /// Writes the commission number of the selected picker line into Params. Example: a
        /// selected "A7 Assembly" writes "A7".
        /// </summary>
        private void GetCommissionFromField()
        {
            // Reset first, so an earlier number does not survive when nothing is selected.
            Params.BDECommissionNumber = "";

            // SelectedIndex is -1 when nothing is selected (an empty list), and the number then
            // stays empty, so the activity button still books.
            if (fldCommission.SelectedIndex < 0)
            {
                return;
            }

            string text = fldCommission.Items[fldCommission.SelectedIndex];
            // The lookup uses the display line as its key, so the line must have come from
            // SetWorkAndCommission, which built both.
            Params.BDECommissionNumber = CommisssionDictionary[text];
        }

        /// <summary>
        /// Same as GetCommissionFromField for the work picker. Example: "12 Paint" writes "12" to
        /// BDEWorkCode.
        /// </summary>
        private void GetWorkFromField()
        {
            Params.BDEWorkCode = "";

            if (fldWork.SelectedIndex < 0)
            {
                return;
            }

            string text = fldWork.Items[fldWork.SelectedIndex];
            Params.BDEWorkCode = WorkDictionary[text];
        }

        private void SetWorkField(string BDELastWorkCode)
        {
            // Matches by substring on the code followed by the separator. The loop does not stop
            // at a hit, so the last matching line is selected. Code "12" matches "12 Paint" and
            // also "112 Sand".
            for (int i = 0; i < fldWork.Items.Count; i++)
            {
                if (fldWork.Items[i].Contains(BDELastWorkCode + SEPARATOR))
                {
                    fldWork.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Restores the commission the same way, by substring and with the last hit winning.
        /// </summary>
        private void SetCommissionField(string BDELastCommissionNumber)
        {
            for (int i = 0; i < fldCommission.Items.Count; i++)
            {
                if (fldCommission.Items[i].Contains(BDELastCommissionNumber + SEPARATOR))
                {
                    fldCommission.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Raises the occurrence count of the shared Work entry whose line equals the selected one.
        /// SetWorkAndCommission sorts by that count, so often-used work moves up the next time the
        /// page is built.
        /// </summary>
        private void AddWorkOccurrence()
        {
            foreach (Work obj in Params.Works)
            {
                // Indexes Items with SelectedIndex directly, so a work must be selected when this
                // runs.
                if (fldWork.Items[fldWork.SelectedIndex] == obj.Code + SEPARATOR + obj.Text)
                {
                    obj.Occurrence = obj.Occurrence + 1;
                }
            }
        }

        /// <summary>
        /// Commission counterpart of AddWorkOccurrence. Example: a count of 2 becomes 3, and the
        /// commission then ranks above those used twice.
        /// </summary>
        private void AddCommissionOccurrence()
        {
            foreach (Commission obj in Params.Commissions)
            {
                if (fldCommission.Items[fldCommission.SelectedIndex] == obj.Number + SEPARATOR + obj.Text)
                {
                    obj.Occurrence = obj.Occurrence + 1;
                }
            }
        }
        #endregion

        #region Warnings
        /// <summary>
        /// Lets the user retry GPS from the warning icon. With permission it reads a position and
        /// reports the cause of a failure; without permission it opens the app's settings.
        /// </summary>
        async void GPSWarning()
        {
            var granted = await PermissionsService.LocationGranted();
            if (granted)
            {
                GpsLookupResult gpsResult = await App.GPSLocator.GetCurrentPosition();

                // Writing GPSWorking can clear the warning and stop the retry timer through
                // Params_OnGPSChanged when the read succeeds.
                Params.GPSWorking = gpsResult.Success;
                if (!gpsResult.Success)
                {
                    // Disabled location services and missing permission get their own messages.
                    // The four other listed codes share one message, and any code not listed shows
                    // nothing.
                    switch (gpsResult.ResultCode)
                    {
                        case GPSResult.ResultCode.LocationDisabled:
                            App.Notifier.Notify(AppResource.Field_Warning, AppResource.Error_EnableLocationServices, NotificationType.Information, true);
                            break;
                        case GPSResult.ResultCode.LocationWhenInUseNotGranted:
                            App.Notifier.Notify(AppResource.Field_Warning, AppResource.Error_LocationPermissions, NotificationType.Information, true);
                            break;
                        case GPSResult.ResultCode.Unknown:
                        case GPSResult.ResultCode.ZeroPosition:
                        case GPSResult.ResultCode.PositionNotReceived:
                        case GPSResult.ResultCode.Error:
                            App.Notifier.Notify(AppResource.Field_Warning, AppResource.Error_GPSService, NotificationType.Information, true);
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
        /// Only informs the user; the warning stays until the connection handler removes it.
        /// </summary>
        void InternetWarning()
        {
            App.Notifier.Notify(AppResource.Field_Warning, AppResource.Error_Internet, NotificationType.Information, true);
        }
        #endregion

        #region Lifecycle Phases

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page cannot be left in the
            // Ende state.
            if(Params.BDEActive == Parameters.ActiveState.Ende) 
            {
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            lblRole.Text = Params.CurrentRoleName;
            // Params.Mode is compared with the CallingMode values as ints. Unknown values fall to
            // default, which hides the label.
            switch (Params.Mode)
            {
                case (int)CallingMode.Default: lblMode.Text = ""; lblMode.IsVisible = false; break;
                case (int)CallingMode.Test: lblMode.Text = AppResource.Text_TestMode + " NEU (ohne Kentico)"; lblMode.IsVisible = true; break;
                case (int)CallingMode.Develop: lblMode.Text = AppResource.Text_DevelopmentMode; lblMode.IsVisible = true; break;
                case (int)CallingMode.Test1: lblMode.Text = AppResource.Text_TestMode + " ALT (mit Kentico)"; lblMode.IsVisible = true; break;
                default: lblMode.Text = ""; lblMode.IsVisible = false; break;
            }

            // Set while the page is visible and cleared in OnDisappearing.
            Params.IsBDEPageOpen = true;

            if (Params.Offline)
            {
                // In offline mode InternetWorking is forced to false, and the offline label and
                // internet warning are shown. As elsewhere, the menu is re-added last.
                Params.InternetWorking = false;

                App.UserSettings.WriteProtocol("Offline Modus = true");
                btnAnalyses.IsVisible = Params.LoggedIn;
                lblOffline.IsVisible = true;
                ToolbarItems.Remove(MenuItem);

                if (!ToolbarItems.Contains(WarningInternet))
                {
                    ToolbarItems.Add(WarningInternet);
                }

                ToolbarItems.Add(MenuItem);
            }

            btnActivity.IsVisible = true;

            // btnAdditionBDE is null only when the constructor failed before creating it.
            if(btnAdditionBDE != null)
            {
                btnAdditionBDE.IsVisible = AdditionButtonVisible(Mission.BDEComment, Mission.BDEPictureList);
            }

            // Shown on every appearance. The one-shot reload timer below re-applies BDEActive, and
            // Params_OnBDEActiveChanged can then hide it again in the Ende state.
            NavigationPage.SetHasBackButton(this, true);

            ReloadBDEActiveTimer.Start(1);
        }

        // Work and Commission is Saved and used from the Login from the Server
        private void SetWorkAndCommission()
        {
            // Rebuilds both pickers and their dictionaries from Params.Works and
            // Params.Commissions. Each list is sorted by occurrence, highest first, then by code
            // or number, and the first line of each is selected.
            WorkDictionary = new Dictionary<string, string>();      
            CommisssionDictionary = new Dictionary<string, string>();
            // Works
            fldWork.Items.Clear();
            WorkDictionary.Clear();

            if (Params.Works != null)
            {
                List<WorkDataItem> worklist = new List<WorkDataItem>();
                // A single struct variable is reused, but as a value type each worklist.Add stores
                // a copy, so the entries stay distinct.
                WorkDataItem workitem = new WorkDataItem();

                foreach (Work work in Params.Works)
                {
                    workitem.Code = work.Code;
                    workitem.Text = work.Text;
                    workitem.Occurrence = work.Occurrence;
                    worklist.Add(workitem);
                }

                // Example: A with 0 uses, B with 3 and C with 3 are listed B, C, A. Codes compare
                // as strings, so "10" comes before "9".
                foreach (var item in worklist.OrderByDescending(p => p.Occurrence).ThenBy(p => p.Code))
                {
                    var NextLine = item.Code + SEPARATOR + item.Text;
                    fldWork.Items.Add(NextLine);
                    // Dictionary.Add throws on a duplicate line, so two works with the same code
                    // and text raise an exception to the caller.
                    WorkDictionary.Add(NextLine, item.Code);
                }
            }

            // Commissions
            fldCommission.Items.Clear();
            CommisssionDictionary.Clear();

            if (Params.Commissions != null)
            {

                List<CommissionDataItem> commissionlist = new List<CommissionDataItem>();
                CommissionDataItem commissionItem = new CommissionDataItem();

                foreach (Commission commission in Params.Commissions)
                {
                    commissionItem.Number = commission.Number;
                    commissionItem.Text = commission.Text;
                    commissionItem.Occurrence = commission.Occurrence;
                    commissionlist.Add(commissionItem);
                }

                // Commissions are ordered like works: occurrence descending, then number as a
                // string.
                foreach (var item in commissionlist.OrderByDescending(p => p.Occurrence).ThenBy(p => p.Number))
                {
                    var NextLine = item.Number + SEPARATOR + item.Text;
                    fldCommission.Items.Add(NextLine);
                    CommisssionDictionary.Add(NextLine, item.Number);
                }
            }

            // Selecting index 0 raises SelectedIndexChanged, so the handlers attached in the
            // constructor write the first number and code into Params.
            if (fldCommission.Items.Count > 0)
            {
                fldCommission.SelectedIndex = 0;
            }

            if (fldWork.Items.Count > 0)
            {
                fldWork.SelectedIndex = 0;
            }

            // The self-assignments route the current comment and pictures through the Mission
            // setters. If those raise their change events, the addition button's visibility is
            // recomputed.
            Mission.BDEComment = Mission.BDEComment;
            Mission.BDEPictureList = Mission.BDEPictureList;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears the flag set in OnAppearing, so IsBDEPageOpen is true only while the page is
            // shown.
            Params.IsBDEPageOpen = false;
        }
        #endregion

        #region StructFiles
        /// <summary>
        /// A value-type copy of a Work's code, text and count, used only for sorting in
        /// SetWorkAndCommission.
        /// </summary>
        struct WorkDataItem
        {
            public string Code { get; set; }
            public string Text { get; set; }
            public int Occurrence { get; set; }
        }

        /// <summary>
        /// A value-type copy of a Commission's number, text and count, used only for sorting in
        /// SetWorkAndCommission.
        /// </summary>
        struct CommissionDataItem
        {
            public string Number { get; set; }
            public string Text { get; set; }
            public int Occurrence { get; set; }
        }
        #endregion
    }
}

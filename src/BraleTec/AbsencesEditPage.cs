/*
 * An edit page that shows one absence record, lets the user change it, and saves or deletes it
 * through an AbsencesEditController. The constructor builds the pickers, switch, editor and image
 * buttons. SetDataComponent then fills them either from an existing record (one with an ID), in
 * read-only browse mode, or with defaults for a new one, in edit mode. EditMode and
 * EditModeButtons move the page between browse and edit states. SetDatoToAndAllDayFlag keeps the
 * to-date from falling before the from-date and forces all-day for absences spanning several days.
 * SaveAbsence writes the field values back into the same Absence object before handing it to the
 * controller.
 */
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using BraleTec.Resources;
using Microsoft.Maui.ApplicationModel;

namespace BraleTec;

#nullable disable
public class AbsencesEditPage : DefaultView
{
    readonly Label lblAbsenceReason;
    readonly Picker fldAbsenceReason;
    readonly Label lblComment;
    readonly Editor fldComment;
    readonly Switch fldAllDay;
    /// <summary>
    /// Set on the first update notification so the page is popped only once, even if the shared
    /// event fires again before the pop completes.
    /// </summary>
    bool GoBack;
    Parameters Params;
    AbsencesEditController AbsEditController;
    DatePicker fldDateFrom;
    TimePicker fldTimeFrom;
    DatePicker fldDateTo;
    TimePicker fldTimeTo;
    Microsoft.Maui.Controls.Label lblAllDay;
    Microsoft.Maui.Controls.Label lblDateFrom;
    Microsoft.Maui.Controls.Label lblDateTo;
    Microsoft.Maui.Controls.Image btnDelete;
    Microsoft.Maui.Controls.Image btnEdit;
    Microsoft.Maui.Controls.Image btnSave;

    /// <summary>
    /// The record being shown and edited; SaveAbsence writes into this same object rather than into
    /// a copy, and it is never null after the constructor.
    /// </summary>
    ServiceReference1.Absence editAbsence;

    enum EditModeStatus
    {
        Browse,
        Edit,
        New,
        Disabled
    }

    /// <summary>
    /// Tick count in milliseconds of the last accepted save tap, used by SaveAbsence to drop
    /// repeated taps.
    /// </summary>
    double mLastClickTime;

    public AbsencesEditPage(ServiceReference1.Absence editAbsence) : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
    {
        try
        {
            Params = Parameters.Instance;

            Title = AppResource.Field_Absences;
            this.editAbsence = editAbsence;
            // The page subscribes to the shared Parameters instance; saving or deleting closes the
            // page through this handler rather than directly. The handler is removed once the page
            // is popped.
            Params.OnAbsenceUpdatedChanged += Params_OnAbsenceUpdatedChanged;

            AbsEditController = new AbsencesEditController();

            if (this.editAbsence == null)
            {
                this.editAbsence = new ServiceReference1.Absence();
            }

            lblDateFrom = new Label { TextColor = Colors.White, Text = AppResource.Field_From, HorizontalOptions = LayoutOptions.Start };
            lblAllDay = new Label { TextColor = Colors.White, FontSize = TextSize, Text = AppResource.Field_AllDay, HorizontalOptions = LayoutOptions.End };
            fldDateFrom = new DatePicker();
            fldDateFrom.DateSelected += FldDateFrom_DateSelected;
            fldTimeFrom = new TimePicker { Time = new TimeSpan(0, 0, 0), IsEnabled = true, IsVisible = true, TextColor = Colors.White };

            lblDateTo = new Label { TextColor = Colors.White, Text = AppResource.Field_To };
            fldDateTo = new DatePicker();
            fldDateTo.DateSelected += fldDateTo_DateSelected;
            fldTimeTo = new TimePicker { Time = new TimeSpan(0, 0, 0), IsEnabled = true, IsVisible = true, TextColor = Colors.White };

            fldAllDay = new Switch { IsToggled = false, HorizontalOptions = LayoutOptions.End };
            fldAllDay.Toggled += fldAllDay_Toggled;

            lblAbsenceReason = new Label { Text = AppResource.Field_AbsenceReason, TextColor = Colors.White };

            fldAbsenceReason = new Picker { Title = AppResource.Field_AbsenceReason, IsVisible = true, IsEnabled = true, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            // Picker entries are the reason texts in the order of Params.AbsenceReasons;
            // GetAbsenceReasonID and SetDataComponent map between text and record by that text.
            foreach (var reason in Params.AbsenceReasons)
            {
                fldAbsenceReason.Items.Add(reason.Text);
            }

            lblComment = new Label { Text = AppResource.Field_Comment, TextColor = Colors.White };
            fldComment = new Editor() { HeightRequest = 150, TextColor = Colors.White };

            // Each image acts as a button through its tap recognizer; save and delete run their
            // async handlers inside the command lambda.
            btnEdit = new Image { Source = ImageSource.FromFile("erp_edit.png"), IsVisible = true, GestureRecognizers = { new TapGestureRecognizer { Command = new Command(EditAbsence) } } };
            btnSave = new Image { Source = ImageSource.FromFile("erp_save.png"), IsVisible = true, GestureRecognizers = { new TapGestureRecognizer { Command = new Command(async () => await SaveAbsence()) } } };
            btnDelete = new Image { Source = ImageSource.FromFile("erp_delete.png"), IsVisible = true, GestureRecognizers = { new TapGestureRecognizer { Command = new Command(async () => await DeleteAbsence()) } } };

            var grid = new Grid
            {
                Padding = new Thickness(10),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition(GridLength.Auto),//0
                    new RowDefinition(GridLength.Auto),//1
                    new RowDefinition(GridLength.Auto),//2
                    new RowDefinition(GridLength.Auto),//3
                    new RowDefinition(GridLength.Auto),//4
                    new RowDefinition(GridLength.Auto),//5
                    new RowDefinition(GridLength.Auto),//6
                    new RowDefinition(GridLength.Auto),//7
                    new RowDefinition(GridLength.Star)//8
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Auto),//0
                    new ColumnDefinition(GridLength.Auto),//1
                    new ColumnDefinition(GridLength.Star)//2
                }
            };
            // Grid.Add takes column then row, so the date, reason and comment controls stack in
            // column 0 while the all-day label and switch sit in column 2 of the first two rows.
            grid.Add(lblDateFrom, 0, 0);
            grid.Add(fldDateFrom, 0, 1);
            grid.Add(fldTimeFrom, 1, 1);
            grid.Add(lblDateTo, 0, 2);
            grid.Add(fldDateTo, 0, 3);
            grid.Add(fldTimeTo, 1, 3);
            grid.Add(lblAbsenceReason, 0, 4);
            grid.Add(fldAbsenceReason, 0, 5);
            grid.Add(lblComment, 0, 6);
            grid.Add(fldComment, 0, 7);
            grid.SetColumnSpan(fldComment, 3);
            grid.Add(lblAllDay, 2, 0);
            grid.Add(fldAllDay, 2, 1);

            Content = new ScrollView
            {
                Content = new VerticalStackLayout()
                {
                    VerticalOptions = LayoutOptions.Start,
                    Children =
                {
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            btnEdit,
                            btnDelete,
                            btnSave,
                        }
                    },
                    grid
                }
                }
            };



            // An implicit Label style in the scroll view's resources gives every label below it a
            // top margin of 10.
            var style = new Style(typeof(Microsoft.Maui.Controls.Label))
            {
                Setters =
                    {
                    new Setter
                    {
                        Property = Microsoft.Maui.Controls.Label.MarginProperty,
                        Value = new Thickness(0, 10, 0, 0)
                    }                    
                }
            };
            Content.Resources.Add(style);


            // Runs after all controls exist and have handlers attached, so setting dates and the
            // all-day flag here already triggers the date and toggle handlers.
            SetDataComponent();
        }
        finally
        {
            // Clears the shared loading value whether or not building the page threw.
            Params.IsLoading = string.Empty;
        }
    }

    private void FldDateFrom_DateSelected(object sender, DateChangedEventArgs e)
    {
        SetDatoToAndAllDayFlag();
    }

    private void fldDateTo_DateSelected(object sender, DateChangedEventArgs e)
    {
        SetDatoToAndAllDayFlag();
    }

    /// <summary>
    /// With the from-date on or after the to-date, the to-date is pulled up to the from-date and
    /// the user may choose all-day freely. With the to-date later, the absence covers several days,
    /// so all-day is forced on and the switch locked. Example: from-date day 5 and to-date day 3
    /// gives to-date day 5 with the switch enabled. Setting IsToggled raises Toggled, which hides
    /// the time pickers.
    /// </summary>
    private void SetDatoToAndAllDayFlag()
    {
        if (fldDateFrom.Date >= fldDateTo.Date)
        {
            fldDateTo.Date = fldDateFrom.Date;
            fldAllDay.IsEnabled = true;
        }
        else
        {
            fldAllDay.IsToggled = true;
            fldAllDay.IsEnabled = false;
        }
    }

    /// <summary>
    /// The time pickers are hidden, not cleared; SaveAbsence ignores them when the switch is on.
    /// </summary>
    private void fldAllDay_Toggled(object sender, ToggledEventArgs e)
    {
        fldTimeFrom.IsVisible = !e.Value;
        fldTimeTo.IsVisible = !e.Value;
    }

    /// <summary>
    /// The notification may arrive off the UI thread, so navigation is marshalled to the main
    /// thread. A false value is ignored, and an exception thrown synchronously by PopAsync is
    /// swallowed.
    /// </summary>
    private void Params_OnAbsenceUpdatedChanged(bool value)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (value)
            {
                Params.IsLoading = string.Empty;
                if (!GoBack)
                {
                    GoBack = true;
                    try
                    {
                        Navigation.PopAsync(false);
                    }
                    catch { }
                }
            }
        });
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // Unsubscribing only on Pop keeps the handler alive while another page is pushed on top,
        // so a later update can still close this page.
        if (args.NavigationType == NavigationType.Pop)
            Params.OnAbsenceUpdatedChanged -= Params_OnAbsenceUpdatedChanged;
    }

    private void SetDataComponent()
    {
        // A record with an ID is shown read-only. The all-day flag is assigned after the dates, so
        // the stored value wins over whatever the date handler set.
        if (editAbsence.ID.HasValue)
        {
            fldDateFrom.Date = editAbsence.DateFrom;
            fldTimeFrom.Time = editAbsence.DateFrom.TimeOfDay;
            fldDateTo.Date = editAbsence.DateTo;
            fldTimeTo.Time = editAbsence.DateTo.TimeOfDay;
            // IndexOf returns -1 when the stored reason text is not among the picker items, which
            // leaves the picker with no selection.
            fldAbsenceReason.SelectedIndex = fldAbsenceReason.Items.IndexOf(editAbsence.ReasonText);
            fldComment.Text = editAbsence.Notice;
            fldAllDay.IsToggled = editAbsence.AllDay;
            EditMode(false);
            EditModeButtons(EditModeStatus.Browse);
        }
        else
        {
            // A new record starts on today in both date pickers with midnight times, the first
            // reason selected and editing enabled.
            fldDateFrom.Date = DateTime.Now;
            fldTimeFrom.Time = new TimeSpan(0, 0, 0);
            fldDateTo.Date = DateTime.Now;
            fldTimeTo.Time = new TimeSpan(0, 0, 0);
            fldAbsenceReason.SelectedIndex = 0;
            fldComment.Text = "";
            fldAllDay.IsToggled = false;
            EditMode(true);
            EditModeButtons(EditModeStatus.New);
        }
    }

    private void EditMode(bool Active)
    {
        fldDateFrom.IsEnabled = Active;
        fldDateFrom.TextColor = Active ? Colors.White : Colors.LightGray;
        fldTimeFrom.IsEnabled = Active;
        fldTimeFrom.TextColor = Active ? Colors.White : Colors.LightGray;
        fldDateTo.IsEnabled = Active;
        fldDateTo.TextColor = Active ? Colors.White : Colors.LightGray;
        fldTimeTo.IsEnabled = Active;
        fldTimeTo.TextColor = Active ? Colors.White : Colors.LightGray;
        fldAbsenceReason.IsEnabled = Active;
        fldAbsenceReason.TextColor = Active ? Colors.White : Colors.LightGray;
        fldComment.IsEnabled = Active;
        fldComment.IsEnabled = Active;
        // The switch is enabled here first, and the date rule that follows may lock it again when
        // the range spans several days; reversing the order would unlock it wrongly.
        fldAllDay.IsEnabled = Active;
        if (Active)
            SetDatoToAndAllDayFlag();
    }

    private void EditModeButtons(EditModeStatus Mode)
    {
        switch (Mode)
        {
            case EditModeStatus.Browse:
                // Edit and delete appear only for a stored record that the data marks as editable;
                // see IsEditable.
                btnDelete.IsVisible = IsEditable();
                btnEdit.IsVisible = IsEditable();
                btnSave.IsVisible = false;
                break;
            case EditModeStatus.Edit:
                btnDelete.IsVisible = false;
                btnEdit.IsVisible = false;
                btnSave.IsVisible = true;
                break;
            case EditModeStatus.New:
                btnDelete.IsVisible = false;
                btnEdit.IsVisible = false;
                btnSave.IsVisible = true;
                break;
            case EditModeStatus.Disabled:
                btnDelete.IsVisible = false;
                btnEdit.IsVisible = false;
                btnSave.IsVisible = false;
                break;
            default:
                break;
        }
    }

    private bool IsEditable()
    {
        return editAbsence.ID.HasValue && editAbsence.Editable;
    }

    private async Task DeleteAbsence()
    {
        try
        {
            // A record without an ID has nothing stored to delete, so the tap does nothing.
            if (editAbsence.ID.HasValue == true)
            {
                bool result = await DisplayAlert(AppResource.Field_Warning, AppResource.Text_QuestionDeleteAbsence, AppResource.Field_Yes, AppResource.Field_No);
                if (result == true)
                {
                    // On success the page stays open here; closing relies on the update
                    // notification handled in Params_OnAbsenceUpdatedChanged.
                    await AbsEditController.DeleteAbsence(editAbsence);
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are written to the user protocol and then passed to the shared error
            // handler instead of propagating out of the tap command.
            BraleTec.App.UserSettings.WriteProtocol("DeleteAbsence failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
            EventHandledController.ErrorHandler.SendError(ex);
        }
    }

    private void EditAbsence(object obj)
    {
        EditMode(true);
        EditModeButtons(EditModeStatus.Edit);
    }
    private async Task SaveAbsence()
    {
        // Milliseconds since the system started only grow, so the two-second guard holds across
        // midnight too; the first tap on a new page always passes because mLastClickTime starts
        // at 0.
        double currentTimestamp = Environment.TickCount64;
        //Prevent clicking in a short time frame
        if ((currentTimestamp - mLastClickTime) < Constants.DOUBLE_CLICK_TIME_MS)
            return;

        mLastClickTime = currentTimestamp;

        try
        {
            // All-day rebuilds both ends from the dates alone. For example, a from-date and a
            // to-date two days later give 00:00:00 of the first day to 23:59:59 of the third,
            // whatever the hidden time pickers hold.
            if (fldAllDay.IsToggled)
            {
                editAbsence.DateFrom = new DateTime(fldDateFrom.Date.Value.Year, fldDateFrom.Date.Value.Month, fldDateFrom.Date.Value.Day, 0, 0, 0);
                editAbsence.DateTo = new DateTime(fldDateTo.Date.Value.Year, fldDateTo.Date.Value.Month, fldDateTo.Date.Value.Day, 23, 59, 59);
            }
            else
            {
                // Seconds come from the time pickers and milliseconds are dropped, so the stored
                // times are whole seconds.
                editAbsence.DateFrom = new DateTime(fldDateFrom.Date.Value.Year, fldDateFrom.Date.Value.Month, fldDateFrom.Date.Value.Day, fldTimeFrom.Time.Value.Hours, fldTimeFrom.Time.Value.Minutes, fldTimeFrom.Time.Value.Seconds);
                editAbsence.DateTo = new DateTime(fldDateTo.Date.Value.Year, fldDateTo.Date.Value.Month, fldDateTo.Date.Value.Day, fldTimeTo.Time.Value.Hours, fldTimeTo.Time.Value.Minutes, fldTimeTo.Time.Value.Seconds);
            }
            // Gets -1 when no reason is selected or the selected text has no matching reason.
            editAbsence.ReasonID = GetAbsenceReasonID();
            editAbsence.Notice = fldComment.Text;
            editAbsence.AllDay = fldAllDay.IsToggled;
            // Only an existing record is marked editable here; a new record keeps whatever
            // Editable value it was created with.
            if (editAbsence.ID.HasValue)
            {
                editAbsence.Editable = true;
            }

            await AbsEditController.SaveAbsence(editAbsence);

            // Browse mode is restored only after the controller call returns without throwing; on
            // failure the fields stay editable so the user can retry.
            EditMode(false);
            EditModeButtons(EditModeStatus.Browse);
        }
        catch (Exception ex)
        {
            BraleTec.App.UserSettings.WriteProtocol("SaveAbsence failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
            EventHandledController.ErrorHandler.SendError(ex);
        }
    }

    /// <summary>
    /// Looks the selected text up in Params.AbsenceReasons and returns the first reason whose text
    /// matches, so with duplicate texts the earliest entry wins. It returns -1 when the picker is
    /// empty, nothing is selected or no text matches.
    /// </summary>
    private int GetAbsenceReasonID()
    {
        if (fldAbsenceReason.Items.Count > 0 && fldAbsenceReason.SelectedIndex >= 0)
        {
            string reasonText = fldAbsenceReason.Items[fldAbsenceReason.SelectedIndex];
            foreach (var reason in Params.AbsenceReasons)
            {
                if (reason.Text == reasonText)
                {
                    return reason.ID;
                }
            }
        }
        return -1;
    }
}

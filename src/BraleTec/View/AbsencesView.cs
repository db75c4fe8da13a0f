/*
 * Builds a two-column period picker above a stack of rows, all created in code. Init must run
 * after construction: it takes the view model, copies its dates into the pickers, hooks the date
 * events and starts the first load. Reload asks the view model for the absences and rebuilds every
 * row. It runs again when a date changes and when Parameters raises the absence-updated event with
 * true. That event is unsubscribed only when the page is popped.
 */
using BraleTec.Resources;
using BraleTec.ViewModels;

namespace BraleTec.View
{
    /// <summary>
    /// Lists the user's absences for a period; a tap on a row opens it, the add button a new one.
    /// Reloads whenever an absence was saved or deleted.
    /// </summary>
    public class AbsencesView : DefaultView
    {
        AbsencesViewModel _viewModel;
        readonly DatePicker fldDateFrom;
        readonly DatePicker fldDateTo;
        readonly VerticalStackLayout rows = new VerticalStackLayout { Spacing = 5 };

        public AbsencesView() : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
        {
            Title = AppResource.Field_Absences;
            fldDateFrom = new DatePicker { TextColor = Colors.White };
            fldDateTo = new DatePicker { TextColor = Colors.White };

            // Null is passed for a new absence, while a tapped row passes its own absence.
            ToolbarItems.Add(new ToolbarItem { Text = AppResource.Field_Add, Command = new Command(async () => await Navigation.PushAsync(new AbsencesEditPage(null), true)) });

            var period = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }, RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) } };
            period.Add(new Label { Text = AppResource.Field_DateFrom, TextColor = FontColor }, 0, 0);
            period.Add(new Label { Text = AppResource.Field_DateTo, TextColor = FontColor }, 1, 0);
            period.Add(fldDateFrom, 0, 1);
            period.Add(fldDateTo, 1, 1);

            Content = new ScrollView { Content = new VerticalStackLayout { Children = { period, rows } } };

            Parameters.Instance.OnAbsenceUpdatedChanged += Params_OnAbsenceUpdatedChanged;
        }

        internal void Init(AbsencesViewModel viewModel)
        {
            _viewModel = viewModel;
            fldDateFrom.Date = viewModel.DateFrom;
            fldDateTo.Date = viewModel.DateTo;
            // The handlers are hooked only after the dates are copied in, so setting the pickers
            // here does not trigger an extra reload.
            fldDateFrom.DateSelected += Period_DateSelected;
            fldDateTo.DateSelected += Period_DateSelected;
            // The first load is started without waiting for it. Reload catches its own errors, so
            // discarding the task loses no exception.
            _ = Reload();
        }

        private async void Period_DateSelected(object sender, DateChangedEventArgs e)
        {
            // A null picker date keeps the view model's previous date.
            _viewModel.DateFrom = fldDateFrom.Date ?? _viewModel.DateFrom;
            _viewModel.DateTo = fldDateTo.Date ?? _viewModel.DateTo;
            await Reload();
        }

        private void Params_OnAbsenceUpdatedChanged(bool value)
        {
            // The event may come from any thread, so the reload is moved to the main thread, where
            // the rows are changed. A false value is ignored.
            if (value)
                MainThread.BeginInvokeOnMainThread(async () => await Reload());
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            base.OnNavigatedFrom(args);
            // Only a pop unsubscribes. Pushing the edit page on top keeps this page listening, so
            // it can reload when an absence is saved there.
            if (args.NavigationType == NavigationType.Pop)
                Parameters.Instance.OnAbsenceUpdatedChanged -= Params_OnAbsenceUpdatedChanged;
        }

        public async Task Reload()
        {
            try
            {
                await _viewModel.LoadAsync();
                // The rows are cleared only after loading succeeds, so a failed load leaves the
                // previous list showing.
                rows.Children.Clear();
                foreach (var absence in _viewModel.Absences)
                    rows.Children.Add(CreateRow(absence));
            }
            catch (Exception ex)
            {
                EventHandledController.ErrorHandler.SendError(ex);
            }
            finally
            {
                // The loading indicator is cleared whether the load succeeds or fails.
                Parameters.Instance.IsLoading = string.Empty;
            }
        }

        private Microsoft.Maui.Controls.View CreateRow(ServiceReference1.Absence absence)
        {
            // All-day absences show the day, month and year only. Other absences add hours and
            // minutes.
            string format = absence.AllDay ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm";
            var row = new VerticalStackLayout
            {
                Padding = 5,
                Children =
                {
                    new Label { Text = absence.DateFrom.ToString(format) + " - " + absence.DateTo.ToString(format), TextColor = FontColor, FontAttributes = FontAttributes.Bold },
                    new Label { Text = absence.ReasonText + " (" + absence.Days + ")", TextColor = FontColor },
                    new Label { Text = AppResource.Field_AbsenceStatus + ": " + absence.StateText, TextColor = FontColor }
                }
            };
            // Each row captures its own absence, so a tap opens exactly that one for editing.
            row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await Navigation.PushAsync(new AbsencesEditPage(absence), true)) });
            return row;
        }
    }
}

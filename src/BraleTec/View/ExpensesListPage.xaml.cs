/*
 * Shows an employee's expenses with a toolbar that reflects network state and a menu for
 * refreshing the list and uploading expenses queued offline. The employee-info constructor makes
 * an ExpensesListViewModel the binding context, and every handler acts only through that view
 * model's RefreshData or DeleteExpense. While the page is shown, regaining internet uploads queued
 * offline requests and refreshes the list. The toolbar is rebuilt on construction, on each
 * appearance and on each connectivity change.
 */
namespace BraleTec.View;

using BraleTec.Resources;
using BraleTec;
using BraleTec.Control;
using BraleTec.Helpers;
using BraleTec.RestService;
using BraleTec.Services;
using BraleTec.ViewModels;
using GartaRio.Model;
using Microsoft.Maui.Networking;

/// <summary>
///     Expenses List view
/// </summary>
public partial class ExpensesListPage : ContentPage
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ExpensesListPage" /> class.
    /// </summary>
    public ExpensesListPage()
    {
        // No binding context is set here, so every handler's view model check fails and does
        // nothing.
        this.InitializeComponent();
    }

    public ExpensesListPage(EmployeeInfo response)
    {
        // The binding context is set before InitializeComponent so XAML bindings resolve against
        // the view model from the start, with Loading true until setup ends at the last line.
        ExpensesListViewModel vm = new(response);
        vm.Loading = true;
        this.BindingContext = vm;
        this.InitializeComponent();
        vm.Date = DateTime.Now;
        Parameters.Instance.IsLoading = string.Empty;

        this.BackgroundImageSource = @"background.png";

        this.BuildToolbar();

        vm.Loading = false;
    }

    private void BuildToolbar()
    {
        // Clearing first matters because this runs repeatedly; without it, toolbar items would
        // pile up on each call.
        this.ToolbarItems.Clear();

        // Any state other than Internet, such as None or ConstrainedInternet, adds the warning
        // item.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            this.ToolbarItems.Add(new ToolbarItem() { IconImageSource = "warning_internet", Command = new Command(this.NoInternet) });
        }

        this.ToolbarItems.Add(new ToolbarItem() { IconImageSource = "menu.png", Command = new Command(this.ShowMenu) });
    }

    private async void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // Uploads only when access becomes Internet and requests are queued, but the toolbar is
        // rebuilt on every change.
        if (e.NetworkAccess == NetworkAccess.Internet)
        {
            if (OfflineDataController.HasOfflineExpenseRequests())
            {
                using (new WaitHelper())
                {
                    // The upload's result is not checked here, so the list is refreshed whether or
                    // not it succeeded; the WaitHelper is disposed after both.
                    await Actions.UploadOfflineRecords();
                    if (this.BindingContext is ExpensesListViewModel vm)
                    {
                        await vm.RefreshData();
                    }
                }
            }
        }

        this.BuildToolbar();
    }

    private void NoInternet()
    {
        App.Notifier.Notify(AppResource.Field_Warning, AppResource.Message_ExpensesOffline, NotificationType.Information, true);
    }

    protected override async void OnAppearing()
    {
        // Subscribed here and removed in OnDisappearing, so the page reacts to network changes
        // only while shown and the static event does not keep a hidden page alive; changes while
        // hidden show when it appears. Subscribed before the awaited refresh, so a page left
        // during it is not subscribed again after OnDisappearing.
        Connectivity.ConnectivityChanged += this.Connectivity_ConnectivityChanged;
        if (this.BindingContext is ExpensesListViewModel expensesListViewModel)
        {
            Parameters.Instance.IsLoading = AppResource.Field_Loading;
            expensesListViewModel.SelectedExpense = null;

            // Refreshes only when returning by back navigation, then resets the flag so later
            // appearances do not refresh again.
            if (NavigationService.GoingBack)
            {
                await expensesListViewModel.RefreshData();
                NavigationService.GoingBack = false;
            }

            Parameters.Instance.IsLoading = string.Empty;
        }

        this.BuildToolbar();

        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        Connectivity.ConnectivityChanged -= this.Connectivity_ConnectivityChanged;

        base.OnDisappearing();
    }

    private async void ShowMenu()
    {
        List<string> options = new List<string>();

        if (OfflineDataController.HasOfflineExpenseRequests())
        {
            options.Add(AppResource.Text_ExpensesUploadOfflineExpenses);
        }

        options.Add(AppResource.Text_ExpensesRefresh);

        if (!options.Any())
        {
            return;
        }

        // The returned text is matched against the same resource strings used to build the
        // options, so a cancel matches neither branch.
        string action = await this.DisplayActionSheet(string.Empty, AppResource.Field_Cancel, null, options.ToArray());

        if (action == AppResource.Text_ExpensesRefresh)
        {
            if (this.BindingContext is ExpensesListViewModel vm)
            {
                await vm.RefreshData();
            }
        }

        if (action == AppResource.Text_ExpensesUploadOfflineExpenses)
        {
            using WaitHelper waitHelper = new();
            try
            {
                // A false result and a thrown exception both show the failure message; the list is
                // refreshed only on success.
                bool success = await Actions.UploadOfflineRecords();
                if (success)
                {
                    if (this.BindingContext is ExpensesListViewModel vm)
                    {
                        await vm.RefreshData();
                    }
                    await PageDialogService.ShowMessage(AppResource.Text_ExpensesUploaded);
                }
                else
                {
                    await PageDialogService.ShowMessage(AppResource.Text_ExpensesFailedUpload);
                }
            }
            catch
            {
                await PageDialogService.ShowMessage(AppResource.Text_ExpensesFailedUpload);
            }
        }
    }

    internal async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
    {
        // Assumes the handler is attached to an Image whose grandparent's binding context is an
        // ExpenseViewModel; otherwise a cast throws.
        Image image = (Image)sender;

        // Use .Parent.Parent here to get back to the grid column, then use the BindingContext.
        ExpenseViewModel expense = (ExpenseViewModel)image.Parent.Parent.BindingContext;

        if (this.BindingContext is ExpensesListViewModel vm)
        {
            await vm.DeleteExpense(expense);
        }
    }
}

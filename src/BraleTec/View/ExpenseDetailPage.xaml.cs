/*
 * Code-behind for an expense detail screen. It binds an ExpenseDetailViewModel built from the
 * chosen expense and default currency, sets up page actions through
 * ExpenseCommon.InitExpensePages, and loads receipts after the page appears. Both hardware back
 * and the custom back action ask whether to save when the view model allows saving and reports
 * changed data. Receipts can be added from camera or gallery, zoomed, or deleted through action
 * sheets. The connectivity handler is attached on appearing and detached on disappearing, and it
 * repeats the page setup.
 */
using BraleTec.Services;
using BraleTec.View.Controls;
using BraleTec.ViewModels;
using BraleTec.Resources;

namespace BraleTec.View;

public partial class ExpenseDetailPage : ContentPageExtended
{
	/// <summary>
	/// Only prepares the receipt template; no view model is bound by this constructor.
	/// </summary>
	public ExpenseDetailPage()
	{
		InitializeComponent();
		ReceiptsView.ItemTemplate = CreateReceiptTemplate();
	}

    public ExpenseDetailPage(ExpenseViewModel selectedExpense, int defaultCurrencyId)
    {
        InitializeComponent();
        ReceiptsView.ItemTemplate = CreateReceiptTemplate();

        BindingContext = new ExpenseDetailViewModel(selectedExpense, defaultCurrencyId);

        // ShowMenu is handed over as the menu callback; the same call runs again on every
        // connectivity change.
        ExpenseCommon.InitExpensePages(this, ShowMenu);

        if (EnableBackButtonOverride)
        {
            // When the user agrees to save, only the save command runs and no pop happens here, so
            // leaving the page then depends on that command; declining, or having nothing to save,
            // pops the page.
            CustomBackButtonAction = async () =>
            {
                var vm = BindingContext as ExpenseDetailViewModel;

                if (vm != null)
                {
                    if (vm.CanSave && vm.DataChanged())
                    {
                        if (await PageDialogService.ConfirmYesNoAsync(AppResource.Message_ExpensesDetailObjectChangedSave))
                        {
                            vm.SaveExpenseCommand.Execute();
                        }
                        else
                            await Navigation.PopAsync();
                    }
                    else
                        await Navigation.PopAsync();
                }
            };
        }
    }

    /// <summary>
    /// The chosen label is mapped back to the template keys F1, F2 or F3; Cancel or dismissing
    /// matches none of them, so nothing is cleared.
    /// </summary>
    private async void ShowMenu()
    {
        List<string> operationType = new() {
            AppResource.Text_ExpensesClearTemplateF1,
            AppResource.Text_ExpensesClearTemplateF2,
            AppResource.Text_ExpensesClearTemplateF3 };

        string selection = await DisplayActionSheet(
            string.Empty,
            AppResource.Field_Cancel,
            null,
            operationType.ToArray());

        var vm = BindingContext as ExpenseDetailViewModel;

        if (vm != null)
        {
            if (selection == AppResource.Text_ExpensesClearTemplateF1)
                vm.ClearTemplate("F1");
            if (selection == AppResource.Text_ExpensesClearTemplateF2)
                vm.ClearTemplate("F2");
            if (selection == AppResource.Text_ExpensesClearTemplateF3)
                vm.ClearTemplate("F3");
        }
    }

    /// <summary>
    /// Returning true marks the back press as handled, so the page stays unless the dialog path
    /// pops it; returning false lets default navigation go back when there is nothing to save.
    /// GoingBack is set before either outcome.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        NavigationService.GoingBack = true;

        var vm = BindingContext as ExpenseDetailViewModel;
        if (vm != null)
        {
            if (vm.CanSave && vm.DataChanged())
            {
                // The prompt is asynchronous but this override must return at once, so it is
                // queued on the main thread and true is returned immediately.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (await PageDialogService.ConfirmYesNoAsync(AppResource.Message_ExpensesDetailObjectChangedSave))
                    {
                        vm.SaveExpenseCommand.Execute();
                    }
                    else
                        await Navigation.PopAsync();
                });
            }
            else
                return false;
        }

        return true;
    }

    protected override async void OnAppearing()
    {
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

        base.OnAppearing();

        await LazyLoadExpenseReceiptsInTheBackground();
    }

    protected override void OnDisappearing()
    {
        Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

        base.OnDisappearing();
    }

    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        ExpenseCommon.InitExpensePages(this, ShowMenu);
    }
    private async Task LazyLoadExpenseReceiptsInTheBackground()
    {
        // Task.Run keeps the receipt fetch off the UI thread, and the result is passed back on the
        // main thread so the view model update runs there; a null result changes nothing.
        await Task.Run(async () =>
        {
            var receipts = await ((ExpenseDetailViewModel)BindingContext).GetReceipts();

            if (receipts != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ((ExpenseDetailViewModel)BindingContext).OnReceiptsLoaded(receipts);
                });
            }
        });
    }

    private async void ImageButton_OnClicked(object sender, EventArgs e)
    {
        List<string> operationType = new()
        {
            AppResource.Text_TakePicture,
            AppResource.Text_ChooseFromGallery
        };

        string selection = await DisplayActionSheet(
            string.Empty,
            AppResource.Field_Cancel,
            null,
            operationType.ToArray());

        var context = (ExpenseDetailViewModel)BindingContext;

        if (selection == AppResource.Text_TakePicture)
        {
            await context.TakePicture();
        }
        else if (selection == AppResource.Text_ChooseFromGallery)
        {
            await context.PickPicture();
        }
    }

    private async void ReceiptImage_OnTapped(object sender, TappedEventArgs e)
    {
        List<string> images = new List<string>()
            {
                AppResource.Text_ExpensesDetailImageZoom
            };

        // The delete option is offered only when the bound view model allows saving.
        if (BindingContext is ExpenseDetailViewModel vm && vm.CanSave)
        {
            images.Add(AppResource.Text_ExpensesDetailImageDelete);
        }

        string selection = await DisplayActionSheet(
            string.Empty,
            AppResource.Field_Cancel,
            null,
            images.ToArray());

        // The tapped receipt arrives as the gesture parameter and is cast to ReceiptViewModel; its
        // bytes are used for zooming and the whole object for deletion.
        var context = (ReceiptViewModel)e.Parameter;
        if (selection == AppResource.Text_ExpensesDetailImageZoom)
        {
            await NavigationService.Push(new PinchToZoomPage(context.Bytes));
        }
        else if (selection == AppResource.Text_ExpensesDetailImageDelete)
        {
            if (BindingContext is ExpenseDetailViewModel detailVm)
            {
                detailVm.DeleteReceipt(context);
            }
        }
    }
}

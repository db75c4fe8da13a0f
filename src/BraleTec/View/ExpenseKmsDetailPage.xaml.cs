/*
 * Edits one expense's kilometre details, with a view model built from the selected expense and an
 * optional last-used car id. Both the custom back action and the hardware back button ask whether
 * to save when saving is possible and the data has changed. Choosing yes runs the save command,
 * and choosing no pops the page. OnAppearing reads and resets flags on NavigationService that it
 * shares with other pages. It pushes the new-car page when no cars exist, and reloads and selects
 * a newly added car when the page returns.
 */
using BraleTec.Helpers;
using BraleTec.Services;
using BraleTec.View;
using BraleTec.View.Controls;
using BraleTec.ViewModels;
using GartaRio.Model;

namespace BraleTec.View;

public partial class ExpenseKmsDetailPage : ContentPageExtended
{
    public ExpenseKmsDetailPage() => InitializeComponent();

    public ExpenseKmsDetailPage(ExpenseViewModel selectedExpense, int lastCarIdUsed)
    {
        InitializeComponent();

        var vm = new ExpenseKmsDetailViewModel(selectedExpense, lastCarIdUsed);
        vm.StartLoading();
        BindingContext = vm;
        vm.FinishedLoading();
            
        ExpenseCommon.InitExpensePages(this, () =>
        {
            // nothing left to do in here
        });
        if (EnableBackButtonOverride)
        {
            CustomBackButtonAction = async () =>
            {
                if(vm.CanSave && vm.DataChanged())
                {
                    if (await PageDialogService.ConfirmYesNoAsync(BraleTec.Resources.AppResource.Message_ExpensesDetailObjectChangedSave))
                    {
                        vm.SaveExpenseCommand.Execute();
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await Navigation.PopAsync();
                }
            };
        }
    }

    /// <summary>
    /// Passes 0 as the last-used car id.
    /// </summary>
    public ExpenseKmsDetailPage(ExpenseViewModel selectedExpense) : this(selectedExpense, 0)
    {
            
    }
        
    protected override async void OnAppearing()
    {
        base.OnAppearing();
            
        var vm = (ExpenseKmsDetailViewModel) BindingContext;

        // This flag is true when the page reappears from the first-car page, and the return skips
        // the empty-car check for that appearance.
        if (NavigationService.AddFirstCar)
        {
            vm.ReloadCars();
            vm.SelectNewCar();
            NavigationService.AddFirstCar = false;
            return;
        }

        if (vm.Cars.None())
        {
            // Set before pushing, so the branch above runs when this page reappears. The push waits
            // until this appearing is over: pushed from within it, the page would appear again under
            // the new page and not when it returns.
            NavigationService.AddFirstCar = true;
            await Dispatcher.DispatchAsync(() => Navigation.PushAsync(new ExpensesKmsNewCar()));
        }

        // AddedNewCar is reset here so the new car is selected only once, while GoingBack is left
        // as it is.
        if (NavigationService.GoingBack && NavigationService.AddedNewCar)
        {
            vm.ReloadCars();
            vm.SelectNewCar();
            NavigationService.AddedNewCar = false;
        }
    }

    protected override bool OnBackButtonPressed ()
    {
        NavigationService.GoingBack = true;
            
        if (BindingContext is ExpenseKmsDetailViewModel vm)
        {
            // if the save button is enabled and the data has changed then ask for saving data 
            if (vm.CanSave && vm.DataChanged())
            {
                // The dialog is awaited after this method returns, because OnBackButtonPressed
                // must answer at once.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (await PageDialogService.ConfirmYesNoAsync(BraleTec.Resources.AppResource.Message_ExpensesDetailObjectChangedSave))
                    {
                        vm.SaveExpenseCommand.Execute();
                    }
                    else
                    {
                       await Navigation.PopAsync();
                    }
                });
            }
            else
            {
                // Returning false lets the default back navigation run.
                return false;
            }
        }
        // Returning true cancels the default back navigation, which also happens when
        // BindingContext is not this view model.
        return true;
    }

}

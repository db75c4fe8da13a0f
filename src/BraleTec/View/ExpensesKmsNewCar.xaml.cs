/*
 * Edits a car's kilometre expense data, binding a view model that is blank or built from a given
 * car. Both the toolbar back action and the hardware back button check whether the data can be
 * saved and has changed. If so, they ask the user whether to save; otherwise they leave the page.
 */
using System;
using BraleTec.Services;
using BraleTec.Resources;
using BraleTec.View;
using BraleTec.View.Controls;
using BraleTec.ViewModels;
using GartaRio.Model;
using Microsoft.Maui.ApplicationModel;

namespace BraleTec.View
{
	public partial class ExpensesKmsNewCar : ContentPageExtended
	{
		public ExpensesKmsNewCar()
		{
			InitializeComponent();
			BindingContext = new ExpenseKmsNewCarViewModel();
			ExpenseCommon.InitExpensePages(this, () => { });
			if (EnableBackButtonOverride)
			{
				CustomBackButtonAction = async () =>
				{
					if (BindingContext is ExpenseKmsNewCarViewModel vm)
					{
						if (vm.CanSave && vm.DataChanged())
						{
							SaveChangesGoBack();
						}
						else
						{
							await Navigation.PopAsync();
						}
					}
				};
			}
		}

		public ExpensesKmsNewCar(ExpenseCar car)
		{
			InitializeComponent();
			BindingContext = new ExpenseKmsNewCarViewModel(car);
			ExpenseCommon.InitExpensePages(this, () => { });
			if (EnableBackButtonOverride)
			{
				CustomBackButtonAction = async () =>
				{
					if (BindingContext is ExpenseKmsNewCarViewModel vm)
					{
						if (vm.CanSave && vm.DataChanged())
						{
							SaveChangesGoBack();
						}
						else
						{
							await Navigation.PopAsync();
						}
					}
				};
			}
		}

		/// <summary>
		/// Returning true consumes the back press; the save prompt then runs later on the main
		/// thread.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			NavigationService.GoingBack = true;
			if (BindingContext is ExpenseKmsNewCarViewModel vm)
			{
				if (vm.CanSave && vm.DataChanged())
				{
					MainThread.BeginInvokeOnMainThread(SaveChangesGoBack);
				}
				else
				{
					// Returning false lets the platform perform its normal back navigation.
					return false;
				}
			}
			return true;
		}

		private async void SaveChangesGoBack()
		{
			var vm = (ExpenseKmsNewCarViewModel)BindingContext;
			if (await PageDialogService.ConfirmYesNoAsync(AppResource.Message_ExpensesNewCarObjectChangedSave, null))
			{
				// After a yes answer the page is not popped here; only a no answer pops it.
				vm.SaveCarCommand.Execute();
				return;
			}
			await Navigation.PopAsync();
		}
	}
}

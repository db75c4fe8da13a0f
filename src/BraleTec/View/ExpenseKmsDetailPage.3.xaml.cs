using Acr.UserDialogs;
using Microsoft.Maui.Controls;
using BraleTec.ViewModels;
using BraleTec.View.Controls;
using GartaRio.Model;

namespace BraleTec.View;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ExpenseKmsDetailPage : ContentPageExtended
{
	/// <summary>
	/// Logic lives in the view model; this code-behind only loads the compiled XAML.
	/// </summary>
	public ExpenseKmsDetailPage()
	{
		InitializeComponent();     
	}
}

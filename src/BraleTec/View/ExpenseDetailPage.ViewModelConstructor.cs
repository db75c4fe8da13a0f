/*
 * Builds the expense detail page: it loads the XAML layout, gives the receipts list a template
 * made in code, then binds the injected view model.
 */
using BraleTec.ViewModels;
using Microsoft.Maui.Graphics;
using AutoMapper;
using static Microsoft.Maui.ApplicationModel.Permissions;
using GartaRio.Model;
using GartaRio.Helpers;
using BraleTec.View.Controls;
using BraleTec.Ressources;
using Colors = Microsoft.Maui.Graphics.Colors;
using Prism.Commands;

namespace BraleTec.View;

public partial class ExpenseDetailPage : ContentPageExtended
{
    #region Cstor

    public ExpenseDetailPage(ExpenseDetailViewModel expenseDetailViewModel)
    {
        InitializeComponent();
        // Must follow InitializeComponent, which is what assigns ReceiptsView.
        ReceiptsView.ItemTemplate = CreateReceiptTemplate();
        BindingContext = expenseDetailViewModel;
    }

    #endregion Cstor
}

/*
 * Builds the expenses page in code: a month-switching header with totals above a single-selection
 * expense list.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using BraleTec.Resources;
using BraleTec.Converters;
using BraleTec.Custom;
using BraleTec.ViewModels;
using BraleTec.ViewModels.Templates;

namespace BraleTec.View;

public partial class ExpensesListPage : ContentPage
{
    /// <summary>
    /// Bindings without an explicit source resolve against the BindingContext inherited from the
    /// page.
    /// </summary>
    private void InitializeComponent()
    {
        var dateConverter = new DateConverter();
        var stringToVisibleConverter = new StringToVisibleConverter();
        var expenseStatusToColorConverter = new ExpenseStatusToColorConverter();

        Title = AppResource.AppName;
        Resources.Add("DateConverter", dateConverter);
        Resources.Add("StringToVisibleConverter", stringToVisibleConverter);
        Resources.Add("ExpenseStatusToColorConverter", expenseStatusToColorConverter);

        var infoTextStyle = new Style(typeof(Label));
        infoTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
        infoTextStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.BlanchedAlmond });
        Resources.Add("InfoTextStyle", infoTextStyle);

        var listItemTextStyle = new Style(typeof(Label));
        listItemTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
        listItemTextStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.Black });
        Resources.Add("ListItemTextStyle", listItemTextStyle);

        var expensesCardTemplate = new ExpensesCardTemplate { root = this };
        var expensesCard = new DataTemplate(expensesCardTemplate.LoadDataTemplate);
        Resources.Add("ExpensesCard", expensesCard);

        var expenseKmsCardTemplate = new ExpenseKmsCardTemplate { root = this };
        var expenseKmsCard = new DataTemplate(expenseKmsCardTemplate.LoadDataTemplate);
        Resources.Add("ExpenseKmsCard", expenseKmsCard);

        var expenseTypeSelector = new ExpenseTypeSelector
        {
            ExpenseKmsTemplate = expenseKmsCard,
            ExpensesTemplate = expensesCard
        };
        Resources.Add("ExpenseTypeSelector", expenseTypeSelector);

        var collectionView = new CollectionView
        {
            Margin = new Thickness(3),
            BackgroundColor = Colors.Transparent,
            ItemTemplate = expenseTypeSelector
        };
        collectionView.SetBinding(ItemsView.ItemsSourceProperty, "Expenses");
        collectionView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedExpense");
        collectionView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "SelectionChangedCommand");
        collectionView.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItem", source: RelativeBindingSource.Self));
        collectionView.SelectionMode = SelectionMode.Single;
        collectionView.VerticalOptions = LayoutOptions.Fill;

        var headerGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var separator = new Microsoft.Maui.Controls.Shapes.Path
        {
            Stroke = new SolidColorBrush(new Color(0.8f, 0.8f, 0.8f, 1f)),
            Data = new Microsoft.Maui.Controls.Shapes.LineGeometry
            {
                StartPoint = new Point(0, 50),
                EndPoint = new Point(1000, 50)
            }
        };
        Grid.SetRow(separator, 0);
        Grid.SetColumn(separator, 0);
        Grid.SetColumnSpan(separator, 2);
        headerGrid.Children.Add(separator);

        var titleGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(60)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        Grid.SetRow(titleGrid, 0);
        Grid.SetColumn(titleGrid, 0);
        Grid.SetColumnSpan(titleGrid, 2);

        var titleLabel = new Label
        {
            Margin = new Thickness(10),
            FontSize = 25,
            Text = AppResource.Text_ExpensesMenu,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center
        };
        titleGrid.Children.Add(titleLabel);

        var monthGrid = new Grid
        {
            Margin = new Thickness(0, 5, 0, 0),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(200)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(monthGrid, 1);

        var previousMonthArea = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 35,
            HorizontalTextAlignment = TextAlignment.Start,
            Text = " ",
            VerticalTextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(previousMonthArea, 0);
        var previousMonthAreaTap = new TapGestureRecognizer();
        previousMonthAreaTap.SetBinding(TapGestureRecognizer.CommandProperty, "PreviousMonthCommand");
        previousMonthArea.GestureRecognizers.Add(previousMonthAreaTap);
        monthGrid.Children.Add(previousMonthArea);

        var previousMonthLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 35,
            HorizontalTextAlignment = TextAlignment.End,
            Text = "<",
            TextColor = Colors.White,
            VerticalTextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(previousMonthLabel, 0);
        var previousMonthTap = new TapGestureRecognizer();
        previousMonthTap.SetBinding(TapGestureRecognizer.CommandProperty, "PreviousMonthCommand");
        previousMonthLabel.GestureRecognizers.Add(previousMonthTap);
        monthGrid.Children.Add(previousMonthLabel);

        var monthPicker = new DatePickerExt();
        Grid.SetColumn(monthPicker, 1);
        monthPicker.SetBinding(DatePicker.DateProperty, "Date");
        monthPicker.Format = "MMMM yyyy";
        monthPicker.HorizontalOptions = LayoutOptions.Center;
        monthPicker.WidthRequest = 175;
        monthGrid.Children.Add(monthPicker);

        var nextMonthLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 35,
            Text = ">",
            TextColor = Colors.White,
            VerticalTextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(nextMonthLabel, 2);
        var nextMonthTap = new TapGestureRecognizer();
        nextMonthTap.SetBinding(TapGestureRecognizer.CommandProperty, "NextMonthCommand");
        nextMonthLabel.GestureRecognizers.Add(nextMonthTap);
        monthGrid.Children.Add(nextMonthLabel);

        var nextMonthArea = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 35,
            HorizontalTextAlignment = TextAlignment.End,
            Text = " ",
            VerticalTextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(nextMonthArea, 2);
        var nextMonthAreaTap = new TapGestureRecognizer();
        nextMonthAreaTap.SetBinding(TapGestureRecognizer.CommandProperty, "NextMonthCommand");
        nextMonthArea.GestureRecognizers.Add(nextMonthAreaTap);
        monthGrid.Children.Add(nextMonthArea);

        titleGrid.Children.Add(monthGrid);

        var summaryGrid = new Grid
        {
            Margin = new Thickness(10),
            Padding = new Thickness(10, 10, 10, 10),
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.65, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.35, GridUnitType.Star))
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        Grid.SetRow(summaryGrid, 2);

        var provisionalLabel = new Label();
        Grid.SetRow(provisionalLabel, 0);
        Grid.SetColumn(provisionalLabel, 0);
        provisionalLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("WaitingApproval", converter: stringToVisibleConverter));
        provisionalLabel.Style = infoTextStyle;
        provisionalLabel.Text = AppResource.Text_ExpensesProvisional;
        summaryGrid.Children.Add(provisionalLabel);

        var provisionalValueLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
        Grid.SetRow(provisionalValueLabel, 0);
        Grid.SetColumn(provisionalValueLabel, 1);
        provisionalValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("WaitingApproval", converter: stringToVisibleConverter));
        provisionalValueLabel.Style = infoTextStyle;
        provisionalValueLabel.SetBinding(Label.TextProperty, "WaitingApproval");
        provisionalValueLabel.TextType = TextType.Html;
        summaryGrid.Children.Add(provisionalValueLabel);

        var approvedLabel = new Label();
        Grid.SetRow(approvedLabel, 1);
        Grid.SetColumn(approvedLabel, 0);
        approvedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Approved", converter: stringToVisibleConverter));
        approvedLabel.Style = infoTextStyle;
        approvedLabel.Text = AppResource.Text_ExpensesApproved;
        summaryGrid.Children.Add(approvedLabel);

        var approvedValueLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
        Grid.SetRow(approvedValueLabel, 1);
        Grid.SetColumn(approvedValueLabel, 1);
        approvedValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Approved", converter: stringToVisibleConverter));
        approvedValueLabel.Style = infoTextStyle;
        approvedValueLabel.SetBinding(Label.TextProperty, "Approved");
        approvedValueLabel.TextType = TextType.Html;
        summaryGrid.Children.Add(approvedValueLabel);

        var refusedLabel = new Label();
        Grid.SetRow(refusedLabel, 2);
        Grid.SetColumn(refusedLabel, 0);
        refusedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Refused", converter: stringToVisibleConverter));
        refusedLabel.Style = infoTextStyle;
        refusedLabel.Text = AppResource.Text_ExpensesRefused;
        summaryGrid.Children.Add(refusedLabel);

        var refusedValueLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
        Grid.SetRow(refusedValueLabel, 2);
        Grid.SetColumn(refusedValueLabel, 1);
        refusedValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Refused", converter: stringToVisibleConverter));
        refusedValueLabel.Style = infoTextStyle;
        refusedValueLabel.SetBinding(Label.TextProperty, "Refused");
        refusedValueLabel.TextType = TextType.Html;
        summaryGrid.Children.Add(refusedValueLabel);

        titleGrid.Children.Add(summaryGrid);
        headerGrid.Children.Add(titleGrid);

        var newExpenseKmsButton = new Button { Margin = new Thickness(5, 15, 75, 0) };
        Grid.SetRow(newExpenseKmsButton, 0);
        Grid.SetColumn(newExpenseKmsButton, 1);
        newExpenseKmsButton.SetBinding(Button.CommandProperty, "NewExpenseCommand");
        newExpenseKmsButton.CommandParameter = ExpenseTypes.ExpenseKm;
        newExpenseKmsButton.FontFamily = "FontAwesomeSolid";
        newExpenseKmsButton.HorizontalOptions = LayoutOptions.End;
        newExpenseKmsButton.Style = (Style)Application.Current.Resources["RoundButton"];
        newExpenseKmsButton.Text = "\uf1b9";
        newExpenseKmsButton.VerticalOptions = LayoutOptions.Start;
        headerGrid.Children.Add(newExpenseKmsButton);

        var newExpenseButton = new Button { Margin = new Thickness(5, 15, 15, 0) };
        Grid.SetRow(newExpenseButton, 0);
        Grid.SetColumn(newExpenseButton, 1);
        newExpenseButton.SetBinding(Button.CommandProperty, "NewExpenseCommand");
        newExpenseButton.CommandParameter = ExpenseTypes.Expense;
        newExpenseButton.FontFamily = "FontAwesomeSolid";
        newExpenseButton.HorizontalOptions = LayoutOptions.End;
        newExpenseButton.Style = (Style)Application.Current.Resources["RoundButton"];
        newExpenseButton.Text = "\uf15c";
        newExpenseButton.VerticalOptions = LayoutOptions.Start;
        headerGrid.Children.Add(newExpenseButton);

        var noExpensesLabel = new Label
        {
            Margin = new Thickness(10, 0, 10, 0),
            HeightRequest = 50,
            HorizontalTextAlignment = TextAlignment.Center
        };
        Grid.SetRow(noExpensesLabel, 1);
        Grid.SetColumn(noExpensesLabel, 0);
        Grid.SetColumnSpan(noExpensesLabel, 2);
        noExpensesLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowNoExpensesMessage");
        noExpensesLabel.LineBreakMode = LineBreakMode.WordWrap;
        noExpensesLabel.Style = infoTextStyle;
        noExpensesLabel.Text = AppResource.Text_ExpensesNoExpenses;
        noExpensesLabel.VerticalTextAlignment = TextAlignment.Start;
        headerGrid.Children.Add(noExpensesLabel);

        collectionView.Header = headerGrid;

        var contentGrid = new Grid();
        contentGrid.Children.Add(collectionView);

        Content = contentGrid;
    }
}

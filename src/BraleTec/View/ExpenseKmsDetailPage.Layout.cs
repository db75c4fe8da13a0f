/*
 * Builds the kilometre-expense detail page in code. InitializeComponent registers a converter and
 * platform input styles, then nests a form grid and two round buttons in a content grid inside a
 * ScrollView. Every field binds by property path to the BindingContext: pickers for customer,
 * commission and car, a date picker, and three numeric km entries. Most inputs follow CanSave, and
 * orange warning icons show when a validity flag is false, through the shared
 * InvertBooleanConverter. Helpers that call FindStaticResource need their named styles in page or
 * application resources, or construction throws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using BraleTec.Resources;
using GartaRio.Model;
using BraleTec.Converters;
using BraleTec.Custom;
using BraleTec.ViewModels;

namespace BraleTec.View;

public partial class ExpenseKmsDetailPage : BraleTec.View.Controls.ContentPageExtended
{
    private const string IconFontFamily = "FontAwesomeSolid";
    /// <summary>
    /// Glyph strings that render correctly only with IconFontFamily, which every label and button
    /// using them sets.
    /// </summary>
    private const string WarningIcon = "\uF12A";
    private const string AddIcon = "\uF055";
    private const string ClearIcon = "\uF00D";
    private const string SaveIcon = "\uF00C";

    /// <summary>
    /// Entry and DatePicker styles are added without a key, so they apply implicitly to every such
    /// control on the page. The separator is drawn at y 50, matching the 50-unit first form row
    /// under the bound title. Save and cancel share the top-left cell with right margins 85 and 15,
    /// so they sit side by side at the right edge.
    /// </summary>
    private void InitializeComponent()
    {
        var invertBooleanConverter = new InvertBooleanConverter();

        Title = AppResource.AppName;
        Resources.Add("InvertBooleanConverter", invertBooleanConverter);

        var entryStyle = CreatePlatformInputStyle(typeof(Entry));
        entryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Colors.White });
        Resources.Add(entryStyle);
        Resources.Add(CreatePlatformInputStyle(typeof(DatePicker)));

        var contentGrid = new Grid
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
        AddToGrid(contentGrid, separator, 0, 0, 2);

        var formGrid = new Grid
        {
            Margin = new Thickness(10),
            RowDefinitions =
            {
                new RowDefinition(new GridLength(50)),
                new RowDefinition(new GridLength(10)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(2000))
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var titleLabel = new Label
        {
            Margin = new Thickness(0, -5, 0, 0),
            FontSize = 25,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center
        };
        titleLabel.SetBinding(Label.TextProperty, "Title");
        AddToGrid(formGrid, titleLabel, 0, 0, 3);

        AddToGrid(formGrid, CreateFieldTitle(AppResource.Text_ExpensesDetailCustomer), 2, 0, 3);
        AddToGrid(formGrid, CreatePicker(AppResource.Text_ExpensesDetailCustomer, "Name", "Clients", "SelectedClient"), 3, 0, 3);
        AddToGrid(formGrid, CreateFieldWarningIcon("ClientIsValid", invertBooleanConverter), 3, 2);

        AddToGrid(formGrid, CreateFieldTitle(AppResource.Text_ExpensesDetailCommission), 4, 0, 3);
        AddToGrid(formGrid, CreatePicker(AppResource.Text_ExpensesDetailCommission, "Description", "Commissions", "SelectedCommission"), 5, 0, 3);
        AddToGrid(formGrid, CreateFieldWarningIcon("CommissionIsValid", invertBooleanConverter), 5, 2);

        AddToGrid(formGrid, CreateFieldTitle(AppResource.Text_ExpensesKmsDetailCar), 6, 0, 3);

        var carGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(15)),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        AddToGrid(carGrid, CreatePicker(AppResource.Text_ExpensesKmsDetailCar, "Description", "Cars", "SelectedCar"), 0, 0, 2);
        AddToGrid(carGrid, CreateFieldWarningIcon("CarIsValid", invertBooleanConverter), 0, 1);

        var addCarLabel = new Label
        {
            Margin = new Thickness(0, 0, 5, 0),
            FontFamily = IconFontFamily,
            FontSize = 20,
            HorizontalTextAlignment = TextAlignment.Center,
            Text = AddIcon,
            TextColor = Colors.White,
            VerticalTextAlignment = TextAlignment.Center,
            WidthRequest = 25
        };
        addCarLabel.SetBinding(VisualElement.IsVisibleProperty, "CanCreateNewCars");
        var addCarTap = new TapGestureRecognizer();
        addCarTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddNewCarCommand");
        addCarLabel.GestureRecognizers.Add(addCarTap);
        AddToGrid(carGrid, addCarLabel, 0, 2);

        AddToGrid(formGrid, carGrid, 7, 0, 3);

        AddToGrid(formGrid, CreateFieldTitle(AppResource.Text_ExpensesDetailDate), 8, 0, 3);

        var datePicker = new DatePicker();
        datePicker.SetBinding(DatePicker.DateProperty, "Date");
        datePicker.SetBinding(VisualElement.IsEnabledProperty, "CanSave");
        AddToGrid(formGrid, datePicker, 9, 0, 3);

        AddToGrid(formGrid, CreateFieldTitle(AppResource.Text_ExpensesKmsDetailStartKm), 10, 0);
        AddToGrid(formGrid, CreateFieldTitle(AppResource.Text_ExpensesKmsDetailEndKm), 10, 1);
        AddToGrid(formGrid, CreateFieldTitle(AppResource.Text_ExpensesKmsDetailKm), 10, 2);

        AddToGrid(formGrid, CreateKmsGrid(GridLength.Auto, "StartKmsString", "ClearStartKmsCommand", invertBooleanConverter), 11, 0);
        AddToGrid(formGrid, CreateKmsGrid(new GridLength(25), "EndKmsString", "ClearEndKmsCommand", invertBooleanConverter), 11, 1);
        AddToGrid(formGrid, CreateKmsGrid(new GridLength(25), "KmsString", "ClearKmsCommand", invertBooleanConverter), 11, 2);

        AddToGrid(contentGrid, formGrid, 0, 0, 2);

        var saveButton = CreateRoundButton(SaveIcon, "SaveExpenseCommand", new Thickness(5, 15, 85, 0));
        saveButton.SetBinding(VisualElement.IsVisibleProperty, "CanSave");
        AddToGrid(contentGrid, saveButton, 0, 0, 2);

        AddToGrid(contentGrid, CreateRoundButton(ClearIcon, "CancelCommand", new Thickness(5, 15, 15, 0)), 0, 0, 2);

        Content = new ScrollView { Content = contentGrid };
    }

    private static Style CreatePlatformInputStyle(Type targetType)
    {
        // Android gets a margin of 5 on all sides, and other platforms get 0.
        var style = new Style(targetType);
        style.Setters.Add(new Setter
        {
            Property = Microsoft.Maui.Controls.View.MarginProperty,
            Value = DeviceInfo.Platform == DevicePlatform.Android ? new Thickness(5) : new Thickness(0)
        });
        // iOS additionally gets a transparent background.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            style.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent });
        }
        return style;
    }

    private static void AddToGrid(Grid grid, Microsoft.Maui.Controls.View child, int row, int column, int columnSpan = 1)
    {
        // The span is always set, so a call without columnSpan resets the span to 1.
        Grid.SetRow(child, row);
        Grid.SetColumn(child, column);
        Grid.SetColumnSpan(child, columnSpan);
        grid.Children.Add(child);
    }

    private object FindStaticResource(string key)
    {
        // Page resources are checked before application resources.
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        // A missing key makes page construction fail here.
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }

    private Label CreateFieldTitle(string text)
    {
        return new Label
        {
            Style = (Style)FindStaticResource("FieldTitleLabelStyle"),
            Text = text
        };
    }

    private static BindablePicker CreatePicker(string title, string displayMemberPath, string itemsSourcePath, string selectedItemPath)
    {
        var picker = new BindablePicker
        {
            Title = title,
            DisplayMemberPath = displayMemberPath
        };
        // When CanSave is false, the picker is disabled but keeps its bound selection.
        picker.SetBinding(VisualElement.IsEnabledProperty, "CanSave");
        picker.SetBinding(BindablePicker.ItemsSourceProperty, itemsSourcePath);
        picker.SetBinding(BindablePicker.SelectedItemProperty, selectedItemPath);
        return picker;
    }

    private static Label CreateFieldWarningIcon(string validityPath, IValueConverter invertBooleanConverter)
    {
        var icon = new Label
        {
            Margin = new Thickness(0, 0, 5, 0),
            FontFamily = IconFontFamily,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.End,
            Text = WarningIcon,
            TextColor = Colors.Orange,
            VerticalTextAlignment = TextAlignment.Center,
            WidthRequest = 15
        };
        // The visibility is inverted: ClientIsValid false becomes true and the icon shows.
        icon.SetBinding(VisualElement.IsVisibleProperty, new Binding(validityPath, converter: invertBooleanConverter));
        return icon;
    }

    /// <summary>
    /// The start column uses an Auto icon column and the other two a fixed 25. The entry spans both
    /// columns, so the icons overlay its right end.
    /// </summary>
    private Grid CreateKmsGrid(GridLength iconColumnWidth, string textPath, string clearCommandPath, IValueConverter invertBooleanConverter)
    {
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(iconColumnWidth)
            }
        };
        // Disabling the grid also disables the tap targets inside it.
        grid.SetBinding(VisualElement.IsEnabledProperty, "CanSave");

        var entry = new Entry
        {
            Keyboard = Keyboard.Numeric,
            Style = (Style)FindStaticResource("EntriesTriggeredByReadonly")
        };
        // The entry is read-only exactly when CanSave is false.
        entry.SetBinding(InputView.IsReadOnlyProperty, new Binding("CanSave", converter: invertBooleanConverter));
        entry.SetBinding(Entry.TextProperty, textPath);
        AddToGrid(grid, entry, 0, 0, 2);

        // The 30-unit right margin keeps the warning icon left of the clear icon in the same cell.
        // Tapping it runs the same clear command.
        var warningIcon = CreateKmsIcon(WarningIcon, new Thickness(0, 0, 30, 0), clearCommandPath);
        warningIcon.TextColor = Colors.Orange;
        // Every km grid binds the single KmsBlockIsValid flag, so all three warnings show or hide
        // together.
        warningIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("KmsBlockIsValid", converter: invertBooleanConverter));
        AddToGrid(grid, warningIcon, 0, 1);

        var clearIcon = CreateKmsIcon(ClearIcon, new Thickness(0), clearCommandPath);
        clearIcon.SetBinding(VisualElement.IsVisibleProperty, "CanSave");
        AddToGrid(grid, clearIcon, 0, 1);

        return grid;
    }

    /// <summary>
    /// The tap command is bound by path, so it resolves against the inherited BindingContext.
    /// </summary>
    private static Label CreateKmsIcon(string text, Thickness margin, string commandPath)
    {
        var icon = new Label
        {
            Margin = margin,
            FontFamily = IconFontFamily,
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.End,
            Text = text,
            VerticalTextAlignment = TextAlignment.Center,
            WidthRequest = 10
        };
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        icon.GestureRecognizers.Add(tap);
        return icon;
    }

    private Button CreateRoundButton(string text, string commandPath, Thickness margin)
    {
        // The RoundButton style must exist in resources, or FindStaticResource throws.
        var button = new Button
        {
            Margin = margin,
            FontFamily = IconFontFamily,
            HorizontalOptions = LayoutOptions.End,
            Style = (Style)FindStaticResource("RoundButton"),
            Text = text,
            VerticalOptions = LayoutOptions.Start
        };
        button.SetBinding(Button.CommandProperty, commandPath);
        return button;
    }
}

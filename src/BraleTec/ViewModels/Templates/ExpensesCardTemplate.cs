/*
 * Builds one expense card in code: a four-column grid holding stripe, texts, value and icon,
 * wrapped in a white border. Every binding is relative to the row's ExpenseViewModel. Converters,
 * styles and the tap handler are read from root, so root must be assigned before LoadDataTemplate
 * runs. Subclasses change only ValuePath.
 */
using BraleTec.View;

namespace BraleTec.ViewModels.Templates
{
    /// <summary>
    /// Card of an expense in the list: date, description, client, amount, a status stripe and,
    /// while the expense can be changed, a delete icon. Converters and styles come from root.
    /// </summary>
    public class ExpensesCardTemplate
    {
        public ExpensesListPage root;

        /// <summary>
        /// The bound text on the right of the card.
        /// </summary>
        protected virtual string ValuePath => nameof(ExpenseViewModel.AmountText);

        public object LoadDataTemplate()
        {
            // Columns are a 6-unit stripe, the text filling the remaining width, the value sized
            // to its content and a 30-unit icon column. There are three auto-height rows.
            var grid = new Grid
            {
                Padding = new Thickness(10, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(6)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(30))
                },
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
            };

            var stripe = new BoxView();
            // The status goes through the root's converter to the stripe colour.
            stripe.SetBinding(BoxView.ColorProperty, new Binding("Expense.Status", converter: (IValueConverter)root.Resources["ExpenseStatusToColorConverter"]));
            grid.Add(stripe, 0, 0);
            // The stripe spans all three rows at the left edge.
            Grid.SetRowSpan(stripe, 3);

            var date = new Label { Style = (Style)root.Resources["ListItemTextStyle"], FontAttributes = FontAttributes.Bold };
            date.SetBinding(Label.TextProperty, new Binding("Expense.Date", converter: (IValueConverter)root.Resources["DateConverter"]));
            grid.Add(date, 1, 0);

            var value = new Label { Style = (Style)root.Resources["ListItemTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            // Bound by the virtual path, so the km card shows KmsText here and the other cards
            // show AmountText.
            value.SetBinding(Label.TextProperty, ValuePath);
            grid.Add(value, 2, 0);

            var description = new Label { Style = (Style)root.Resources["ListItemTextStyle"], LineBreakMode = LineBreakMode.TailTruncation };
            description.SetBinding(Label.TextProperty, "Expense.Description");
            grid.Add(description, 1, 1);
            // The description and client span the text and value columns, so they can use the
            // space below the value.
            Grid.SetColumnSpan(description, 2);

            var client = new Label { FontSize = 14, TextColor = Colors.Gray };
            client.SetBinding(Label.TextProperty, "Expense.Client.FullName");
            grid.Add(client, 1, 2);
            Grid.SetColumnSpan(client, 2);

            // Tapping the icon reaches ExpensesListPage.TapGestureRecognizer_OnTapped, which takes
            // the expense from image.Parent.Parent (the border around this grid).
            var delete = new Image
            {
                Source = new FontImageSource { FontFamily = "FontAwesomeSolid", Glyph = "\uf1f8", Color = Colors.Gray, Size = 18 },
                HorizontalOptions = LayoutOptions.End
            };
            // The icon is shown only while CanEdit holds, that is, while the expense is neither
            // approved nor refused.
            delete.SetBinding(VisualElement.IsVisibleProperty, nameof(ExpenseViewModel.CanEdit));
            var tap = new TapGestureRecognizer();
            tap.Tapped += root.TapGestureRecognizer_OnTapped;
            delete.GestureRecognizers.Add(tap);
            grid.Add(delete, 3, 0);
            // Spans all rows in the last column.
            Grid.SetRowSpan(delete, 3);

            return new Border { Margin = new Thickness(5), BackgroundColor = Colors.White, Content = grid };
        }
    }
}

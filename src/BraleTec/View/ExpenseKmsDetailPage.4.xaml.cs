using CommunityToolkit.Maui.Behaviors;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using BraleTec.View.Controls;
using BraleTec.ViewModels;
using BraleTec.Tools;

namespace BraleTec.View
{
    public partial class ExpenseKmsDetailPage : ContentPageExtended
    {
        public ExpenseKmsDetailPage()
        {
            BuildLayout();
        }

        private void BuildLayout()
        {
            // The numeric keyboard only changes the on-screen keys; the value still arrives as
            // text, hence KmsString.
            var kmsEntry = new Entry
            {
                Keyboard = Keyboard.Numeric
            };
            // Two-way, so typed text reaches KmsString and a cleared value from ClearKmsCommand
            // shows back in the field.
            kmsEntry.SetBinding(Entry.TextProperty, nameof(ExpenseKmsDetailViewModel.KmsString), BindingMode.TwoWay);

            var kmsValidation = new TextValidationBehavior();
            // OneWayToSource: the behavior pushes its validity into KmsBlockIsValid as the text
            // changes, and the view model never drives the behavior.
            kmsValidation.SetBinding(ValidationBehavior.IsValidProperty, nameof(ExpenseKmsDetailViewModel.KmsBlockIsValid), BindingMode.OneWayToSource);
            kmsEntry.Behaviors.Add(kmsValidation);

            var clearKmsInlineButton = new Button
            {
                Text = "X"
            };
            clearKmsInlineButton.SetBinding(Button.CommandProperty, nameof(ExpenseKmsDetailViewModel.ClearKmsCommand));

            // The star column takes the remaining width and the auto column fits the inline clear
            // button.
            var kmsBlock = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            kmsBlock.Add(kmsEntry, 0, 0);
            kmsBlock.Add(clearKmsInlineButton, 1, 0);

            var clearButton = new Button
            {
                Text = "Clear"
            };
            clearButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ExpenseKmsDetailViewModel.CanSave));
            clearButton.SetBinding(Button.CommandProperty, nameof(ExpenseKmsDetailViewModel.ClearKmsCommand));

            var saveButton = new Button
            {
                Text = "Save"
            };
            saveButton.SetBinding(Button.CommandProperty, nameof(ExpenseKmsDetailViewModel.SaveExpenseCommand));
            saveButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ExpenseKmsDetailViewModel.CanSave));

            var cancelButton = new Button
            {
                Text = "Cancel"
            };
            cancelButton.SetBinding(Button.CommandProperty, nameof(ExpenseKmsDetailViewModel.CancelCommand));

            var buttonsBlock = new HorizontalStackLayout
            {
                Spacing = 10,
                Children = { clearButton, saveButton, cancelButton }
            };

            Content = new VerticalStackLayout
            {
                Padding = 20,
                Spacing = 20,
                Children = { kmsBlock, buttonsBlock }
            };
        }
    }
}

/*
 * Picks the card template for each list row: km expenses get ExpenseKmsTemplate and every other
 * type gets ExpensesTemplate. Each item must be an ExpenseViewModel.
 */
namespace BraleTec.ViewModels.Templates
{
    public class ExpenseTypeSelector : DataTemplateSelector
    {
        public DataTemplate ExpenseKmsTemplate { get; set; }
        public DataTemplate ExpensesTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
            ((ExpenseViewModel)item).Expense.ExpenseType == ExpenseTypes.ExpenseKm ? ExpenseKmsTemplate : ExpensesTemplate;
    }
}

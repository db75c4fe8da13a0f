namespace BraleTec.ViewModels.Templates
{
    /// <summary>
    /// Card of a car trip: as an expense card, with the kilometres (or "in progress") on the right.
    /// </summary>
    public class ExpenseKmsCardTemplate : ExpensesCardTemplate
    {
        protected override string ValuePath => nameof(ExpenseViewModel.KmsText);
    }
}

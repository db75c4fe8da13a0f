/*
 * String constants naming the two expense categories, general and per-kilometre.
 */
namespace BraleTec.ViewModels
{
    public static class ExpenseTypes
    {
        public const string Expense = "Spesen";
        public const string ExpenseKm = "Auto";
    }
}

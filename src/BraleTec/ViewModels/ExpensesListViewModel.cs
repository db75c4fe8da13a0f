/*
 * Shows one month of expenses. The constructor applies the given data. Each month change or
 * successful reload replaces the EmployeeInfo, rebuilds the expense rows and raises the totals.
 * The commands load the helper lists and then open new or existing expenses on the kms detail page
 * or on the general detail page. Loading lets ChangeMonth move the date without the Date setter
 * starting its own reload.
 */
using System.Windows.Input;
using BraleTec.Helpers;
using BraleTec.Resources;
using BraleTec.RestService;
using BraleTec.Services;
using BraleTec.View;
using GartaRio.Helpers;
using GartaRio.Model;

namespace BraleTec.ViewModels
{
    /// <summary>
    /// The expenses of one month with their totals per state.
    /// </summary>
    public class ExpensesListViewModel : ObservableViewModel
    {
        /// <summary>
        /// The last applied data, which supplies the totals, the last car id and the default
        /// currency.
        /// </summary>
        private EmployeeInfo _info;
        private DateTime _date = DateTime.Today;
        private ExpenseViewModel _selectedExpense;

        public ExpensesListViewModel(EmployeeInfo info)
        {
            PreviousMonthCommand = new Command(async () => await ChangeMonth(-1));
            NextMonthCommand = new Command(async () => await ChangeMonth(1));
            // The command parameter is the expense type; the new expense is a draft dated today.
            NewExpenseCommand = new Command<string>(async type => await OpenExpense(new ExpenseViewModel(new Expense
            {
                ExpenseType = type, Date = ExpensesService.FormatDate(DateTime.Today), Status = ExpenseStatus.Draft
            })));
            SelectionChangedCommand = new Command<ExpenseViewModel>(async expense =>
            {
                // Null arrives when the selection is cleared, and it opens nothing.
                if (expense != null) await OpenExpense(expense);
            });
            Apply(info);
        }

        /// <summary>
        /// While set, a new date does not reload the list.
        /// </summary>
        public bool Loading { get; set; }

        public ObservableRangeCollection<ExpenseViewModel> Expenses { get; } = new();

        public ExpenseViewModel SelectedExpense
        {
            get => _selectedExpense;
            set => Set(ref _selectedExpense, value);
        }

        public string WaitingApproval => Totals(_info.WaitingApproval);
        public string Approved => Totals(_info.Approved);
        public string Refused => Totals(_info.Refused);
        public bool ShowNoExpensesMessage => Expenses.Count == 0;

        public ICommand PreviousMonthCommand { get; }
        public ICommand NextMonthCommand { get; }
        public ICommand NewExpenseCommand { get; }
        public ICommand SelectionChangedCommand { get; }

        /// <summary>
        /// Any day of the month shown; a new month loads that month's expenses.
        /// </summary>
        public DateTime Date
        {
            get => _date;
            set
            {
                // Compared before Set overwrites _date. Another day in the same month changes Date
                // without a reload.
                var otherMonth = value.Year != _date.Year || value.Month != _date.Month;
                // Started without being awaited.
                if (Set(ref _date, value) && otherMonth && !Loading) _ = RefreshData();
            }
        }

        public async Task ChangeMonth(int months)
        {
            Loading = true;
            // Loading suppresses the setter's reload so that the refresh below can be awaited.
            // AddMonths keeps the day where it can, so moving from the 31st to a 30-day month
            // lands on the 30th.
            Date = Date.AddMonths(months);
            Loading = false;
            await RefreshData();
        }

        public async Task RefreshData()
        {
            // Loads from the first of the shown month up to, but not including, the first of the
            // next month.
            var first = new DateTime(Date.Year, Date.Month, 1);
            var info = await ExpensesService.LoadUserExpenses(first, first.AddMonths(1));
            // A null result leaves the current list and totals unchanged.
            if (info != null) Apply(info);
        }

        public async Task DeleteExpense(ExpenseViewModel expense)
        {
            if (!await PageDialogService.ConfirmYesNoAsync(AppResource.Message_ExpensesListDeleteMessage, AppResource.Message_ExpensesListDeleteTitle)) return;

            // The wait indicator stays up through both the delete and the reload.
            using (new WaitHelper())
            {
                await Actions.DeleteExpense(expense.Expense.Id, expense.Expense.ExpenseGuid);
                await RefreshData();
            }
        }

        private void Apply(EmployeeInfo info)
        {
            _info = info;
            // The rows are rebuilt in one replace. The computed properties are then raised,
            // because they read _info and Expenses.
            Expenses.ReplaceRange(info.Expenses.Select(e => new ExpenseViewModel(e)));
            Raise(nameof(WaitingApproval), nameof(Approved), nameof(Refused), nameof(ShowNoExpensesMessage));
        }

        /// <summary>
        /// One line per currency, e.g. "12.50 EUR&lt;br&gt;3.00 CHF"; empty when there is none.
        /// </summary>
        private static string Totals(List<CurrencyTotals> totals) =>
            string.Join("<br>", totals.Select(t => $"{t.Sum:N2} {t.IsoCode}"));

        private async Task OpenExpense(ExpenseViewModel expense)
        {
            using (new WaitHelper())
            {
                // If the lists cannot be loaded, no page opens; returning from inside the block
                // still disposes the wait helper.
                if (!await ExpensesService.LoadHelperLists()) return;
            }

            // Km expenses get the last car used, for preselection; all other types get the default
            // currency.
            await NavigationService.Push(expense.Expense.ExpenseType == ExpenseTypes.ExpenseKm
                ? new ExpenseKmsDetailPage(expense, _info.LastCarIdUsed)
                : new ExpenseDetailPage(expense, _info.DefaultCurrency));
        }
    }
}

/*
 * Edits a car-trip expense. The constructor copies the expense onto pickers and odometer text
 * fields. The setters keep the commission list and the validity flags current. SaveExpense writes
 * the fields back onto the same Expense object and then calls ExpenseViewModel.Save. A string
 * snapshot of the editable fields is taken at construction and again in FinishedLoading, and
 * DataChanged compares against it. Between StartLoading and FinishedLoading the client, commission
 * and car setters drop every assignment, so the selections made in the constructor survive the
 * page's first binding pass.
 */
using System.Windows.Input;
using BraleTec.Resources;
using BraleTec.Services;
using BraleTec.View;
using GartaRio.Helpers;
using GartaRio.Model;
using Prism.Commands;

namespace BraleTec.ViewModels
{
    /// <summary>
    /// A car trip: start and end odometer readings and the kilometres driven.
    /// </summary>
    public class ExpenseKmsDetailViewModel : ObservableViewModel
    {
        /// <summary>
        /// The expense being edited: SaveExpense writes onto its Expense, and its CanEdit drives
        /// CanSave.
        /// </summary>
        private readonly ExpenseViewModel _expense;
        /// <summary>
        /// Every commission from the helper lists; Commissions holds the subset whose AddressId
        /// matches the selected client's id.
        /// </summary>
        private readonly List<Commission> _allCommissions;
        /// <summary>
        /// The State() snapshot that DataChanged compares with; FinishedLoading retakes it.
        /// </summary>
        private string _original;
        private bool _loading;
        private Client _selectedClient;
        private Commission _selectedCommission;
        private ExpenseCar _selectedCar;
        private List<Commission> _commissions = new();
        private DateTime _date;
        private string _startKms;
        private string _endKms;
        private string _kms;

        public ExpenseKmsDetailViewModel(ExpenseViewModel selectedExpense, int lastCarIdUsed)
        {
            _expense = selectedExpense;
            var expense = selectedExpense.Expense;
            var lists = ExpensesService.HelperLists ?? new ExpensesHelperLists();
            Clients = lists.Clients;
            _allCommissions = lists.Commissions;
            Cars = new ObservableRangeCollection<ExpenseCar>(ExpensesService.Cars ?? new List<ExpenseCar>());
            // The client must be chosen before the commission, because its setter fills
            // Commissions, which the next line searches. With no matching client, Set sees null to
            // null as no change, Commissions stays the empty list and no commission is selected.
            SelectedClient = Clients.FirstOrDefault(c => c.Id == expense.Client?.Id);
            SelectedCommission = Commissions.FirstOrDefault(c => c.Id == expense.Commission?.Id);
            // A stored CarId of 0 means no car yet, so the last car used is preselected. For
            // example, CarId 0 and lastCarIdUsed 7 pick car 7 if it is in Cars, and no car
            // otherwise.
            SelectedCar = Cars.FirstOrDefault(c => c.Id == (expense.CarId != 0 ? expense.CarId : lastCarIdUsed));
            _date = ExpensesService.ParseDate(expense.Date);
            // The readings go straight into the fields, so KmsChanged does not run and cannot
            // replace the stored kilometres with a recomputed value while loading.
            _startKms = Text(expense.CarStartKm);
            _endKms = Text(expense.CarEndKm);
            _kms = Text(expense.CarKms);
            Title = expense.Id == 0 ? AppResource.Text_ExpensesDetailNew : AppResource.Text_ExpensesKmsDetailEdit;

            SaveExpenseCommand = new DelegateCommand(async () => await SaveExpense());
            CancelCommand = new Command(async () => await NavigationService.GoBack());
            AddNewCarCommand = new Command(async () =>
            {
                // Creating a car needs a connection; offline the user only gets a warning and no
                // page opens.
                if (!App.ConnectivityChecker.CheckInternetConnection())
                    App.Notifier.Warning(AppResource.Field_Warning, AppResource.Text_ExpensesDetailKmsCannotCreateCarsOffline);
                else
                    await NavigationService.Push(new ExpensesKmsNewCar());
            });
            ClearStartKmsCommand = new Command(() => StartKmsString = string.Empty);
            ClearEndKmsCommand = new Command(() => EndKmsString = string.Empty);
            ClearKmsCommand = new Command(() => KmsString = string.Empty);
            // Taken last so the snapshot includes every value set above.
            _original = State();
        }

        public string Title { get; }
        public bool CanSave => _expense.CanEdit;
        public bool CanCreateNewCars => CanSave;
        public List<Client> Clients { get; }
        public ObservableRangeCollection<ExpenseCar> Cars { get; }

        public DelegateCommand SaveExpenseCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand AddNewCarCommand { get; }
        public ICommand ClearStartKmsCommand { get; }
        public ICommand ClearEndKmsCommand { get; }
        public ICommand ClearKmsCommand { get; }

        public List<Commission> Commissions
        {
            get => _commissions;
            private set => Set(ref _commissions, value);
        }

        /// <summary>
        /// While the page binds to this view model, the pickers' empty selections are ignored.
        /// </summary>
        public Client SelectedClient
        {
            get => _selectedClient;
            set
            {
                // Set returns false for an unchanged value, so the commission list is rebuilt only
                // on a real change and never while loading.
                if (_loading || !Set(ref _selectedClient, value)) return;
                Commissions = _allCommissions.Where(c => c.AddressId == value?.Id).ToList();
                // A commission that belongs to another client is cleared, so client and commission
                // stay a matching pair.
                if (!Commissions.Contains(SelectedCommission)) SelectedCommission = null;
                Raise(nameof(ClientIsValid));
            }
        }

        public Commission SelectedCommission
        {
            get => _selectedCommission;
            set
            {
                if (!_loading && Set(ref _selectedCommission, value)) Raise(nameof(CommissionIsValid));
            }
        }

        public ExpenseCar SelectedCar
        {
            get => _selectedCar;
            set
            {
                if (!_loading && Set(ref _selectedCar, value)) Raise(nameof(CarIsValid));
            }
        }

        public DateTime Date
        {
            get => _date;
            set => Set(ref _date, value);
        }

        public string StartKmsString
        {
            get => _startKms;
            set
            {
                if (Set(ref _startKms, value)) KmsChanged();
            }
        }

        public string EndKmsString
        {
            get => _endKms;
            set
            {
                if (Set(ref _endKms, value)) KmsChanged();
            }
        }

        public string KmsString
        {
            get => _kms;
            set
            {
                if (Set(ref _kms, value)) Raise(nameof(KmsBlockIsValid));
            }
        }

        public bool ClientIsValid => SelectedClient != null;
        public bool CommissionIsValid => SelectedCommission != null;
        public bool CarIsValid => SelectedCar != null;

        /// <summary>
        /// Readings are whole non-negative numbers or empty. Valid: only a start (a trip in
        /// progress), only kilometres, a start with kilometres, or a start and a greater end whose
        /// difference is the kilometres.
        /// </summary>
        public bool KmsBlockIsValid
        {
            get
            {
                // Any reading that is not a whole number, or is negative, makes the block invalid
                // before the range checks run.
                if (!Km(StartKmsString, out var start) || !Km(EndKmsString, out var end) || !Km(KmsString, out var kms)) return false;
                // Example: start 1000 and end 1250 need kms 250. The same end with start 0, or
                // with kms 240, is invalid.
                if (end > 0) return start > 0 && end > start && kms == end - start;
                // Without an end, the only invalid case is start 0 together with kms 0, which
                // includes all three fields empty.
                return start > 0 || kms > 0;
            }
        }

        /// <summary>
        /// A start and a greater end give the kilometres driven.
        /// </summary>
        private void KmsChanged()
        {
            // With start 1000 and end 1250, KmsString becomes "250". Otherwise the typed
            // kilometres are left as they are, also after the end is cleared.
            if (Km(StartKmsString, out var start) && Km(EndKmsString, out var end) && start > 0 && end > start)
                KmsString = (end - start).ToString();
            // Raised here as well, because KmsString is not always changed and its own setter
            // raises this only on a change.
            Raise(nameof(KmsBlockIsValid));
        }

        private static bool Km(string text, out int km)
        {
            km = 0;
            // Empty or whitespace text counts as 0 and is valid, while "abc", "12.5" and "-5"
            // return false. Because && binds tighter than ||, the range check applies only to text
            // that parsed.
            return string.IsNullOrWhiteSpace(text) || int.TryParse(text, out km) && km >= 0;
        }

        /// <summary>
        /// The display counterpart of Km: 0 is shown as an empty field and is read back as 0, so a
        /// missing reading round-trips.
        /// </summary>
        private static string Text(int km) => km == 0 ? string.Empty : km.ToString();

        public void StartLoading() => _loading = true;

        /// <summary>
        /// Retakes the snapshot after the page has bound, so changes made before this point do not
        /// count for DataChanged.
        /// </summary>
        public void FinishedLoading()
        {
            _loading = false;
            _original = State();
        }

        public bool DataChanged() => State() != _original;

        /// <summary>
        /// Ids and texts are joined by "|" in a fixed order. Date uses its default string form, so
        /// a change of day or time changes the state.
        /// </summary>
        private string State() => string.Join("|", SelectedClient?.Id, SelectedCommission?.Id, SelectedCar?.Id, Date, StartKmsString, EndKmsString, KmsString);

        /// <summary>
        /// Refills the bound collection in place from the service's current cars.
        /// </summary>
        public void ReloadCars() => Cars.ReplaceRange(ExpensesService.Cars ?? new List<ExpenseCar>());

        /// <summary>
        /// Selects the car added last.
        /// </summary>
        public void SelectNewCar() => SelectedCar = Cars.LastOrDefault();

        public async Task SaveExpense()
        {
            // The checks run in this order and only the first failure is shown; for example, a
            // missing client and a missing car report only the client.
            var missing = !ClientIsValid ? AppResource.Message_ExpensesDetailClientMissing
                : !CommissionIsValid ? AppResource.Message_ExpensesDetailCommissionMissing
                : !CarIsValid ? AppResource.Message_ExpensesKmsDetailCarMissing
                : !KmsBlockIsValid ? AppResource.Message_ExpensesKmsDetailKmsInvalid
                : null;
            if (missing != null)
            {
                App.Notifier.Error(AppResource.Message_ExpensesDetailErrorTitle, missing);
                return;
            }

            var expense = _expense.Expense;
            // KmsBlockIsValid passed above, so each parse succeeds and the return values are not
            // needed.
            Km(StartKmsString, out var start);
            Km(EndKmsString, out var end);
            Km(KmsString, out var kms);
            expense.ExpenseType = ExpenseTypes.ExpenseKm;
            expense.Client = SelectedClient;
            expense.Commission = SelectedCommission;
            // SelectedCar cannot be null here, because CarIsValid passed.
            expense.CarId = SelectedCar.Id;
            expense.Date = ExpensesService.FormatDate(Date);
            expense.CarStartKm = start;
            expense.CarEndKm = end;
            expense.CarKms = kms;
            try
            {
                // Save marks the expense Waiting and either inserts or updates it depending on its
                // id; no receipt arguments are passed.
                await _expense.Save();
            }
            catch (Exception ex)
            {
                // The request stays queued and is uploaded later.
                App.Log("SaveExpense: " + ex.Message);
                // The user is warned, but the page still closes below.
                App.Notifier.Warning(AppResource.Field_Warning, AppResource.Text_ExpensesFailedUpload);
            }
            await NavigationService.GoBack();
        }
    }
}

/*
 * Edits one expense and its receipts for the detail page. The constructor copies the expense's
 * values into bindable properties, takes the choice lists from ExpensesService.HelperLists, and
 * finally records the snapshot that DataChanged compares against. Choosing a client narrows the
 * commissions to that client's. Receipts are loaded separately: GetReceipts fetches them and
 * OnReceiptsLoaded merges them with those added or removed in the meantime. SaveExpense checks the
 * fields, writes them back into the expense, and has ExpenseViewModel save the new receipts and
 * the deleted IDs. It then goes back even when the upload fails.
 */
using System.Globalization;
using System.Windows.Input;
using BraleTec.Resources;
using BraleTec.RestService;
using BraleTec.Services;
using GartaRio.Helpers;
using GartaRio.Model;
using GartaRio.Requests;
using Newtonsoft.Json;
using Prism.Commands;

namespace BraleTec.ViewModels
{
    /// <summary>
    /// One expense with receipts; three templates (F1-F3) keep often used values.
    /// </summary>
    public class ExpenseDetailViewModel : ObservableViewModel
    {
        /// <summary>
        /// The entry being edited. Its Expense receives the values on save, and its Save performs
        /// the upload.
        /// </summary>
        private readonly ExpenseViewModel _expense;
        private readonly List<Commission> _allCommissions;
        /// <summary>
        /// IDs of saved receipts removed here. They are sent on save and used to hide those
        /// receipts when the saved list arrives later.
        /// </summary>
        private readonly List<int> _deletedReceipts = new();
        /// <summary>
        /// Snapshot of State(), taken at the end of the constructor.
        /// </summary>
        private readonly string _original;
        private Client _selectedClient;
        private Commission _selectedCommission;
        private Currency _selectedCurrency;
        private List<Commission> _commissions = new();
        private string _amount;
        private string _description;
        private string _receiptsInfo;
        private DateTime _date;
        private bool _reimbursementToEmployee;

        public ExpenseDetailViewModel(ExpenseViewModel selectedExpense, int defaultCurrencyId)
        {
            _expense = selectedExpense;
            var expense = selectedExpense.Expense;
            // Falls back to a new ExpensesHelperLists when the lists were never loaded, so the
            // lookups below do not run against a null HelperLists.
            var lists = ExpensesService.HelperLists ?? new ExpensesHelperLists();
            Clients = lists.Clients;
            Currencies = lists.Currencies;
            _allCommissions = lists.Commissions;
            // The client is set before the commission, so the commission is looked up among the
            // commissions filtered by the client setter.
            SelectedClient = Clients.FirstOrDefault(c => c.Id == expense.Client?.Id);
            SelectedCommission = Commissions.FirstOrDefault(c => c.Id == expense.Commission?.Id);
            // The expense's own currency wins. The default currency id is used only when no
            // currency matches the expense's ISO code.
            SelectedCurrency = Currencies.FirstOrDefault(c => c.IsoCode == expense.CurrencyIsoCode)
                ?? Currencies.FirstOrDefault(c => c.Id == defaultCurrencyId);
            // A zero amount shows as an empty field rather than 0. The text uses the current
            // culture, so 12.5 shows as 12,5 under a German culture.
            _amount = expense.Amount == 0 ? string.Empty : expense.Amount.ToString(CultureInfo.CurrentCulture);
            _description = expense.Description;
            _date = ExpensesService.ParseDate(expense.Date);
            _reimbursementToEmployee = expense.ReimbursementToEmployee;
            // An expense still queued shows the receipts of its queued request.
            if (expense.Id == 0 && Actions.GetExpenseRequestSavedOffline(expense.ExpenseGuid) is { } queued)
                Receipts.AddRange(JsonConvert.DeserializeObject<InsertExpenseRequest>(queued.Data).Receipts?
                    .Select(r => new ReceiptViewModel(new Receipt { Data = Convert.FromBase64String(r.Data), Date = r.Date })) ?? []);
            Title = expense.Id == 0 ? AppResource.Text_ExpensesDetailNew : AppResource.Text_ExpensesDetailEdit;
            StatusText = AppResource.Text_ExpensesDetailStatus + ": " + StatusName(expense.Status);

            SaveExpenseCommand = new DelegateCommand(async () => await SaveExpense());
            CancelCommand = new Command(async () => await NavigationService.GoBack());
            TemplateCommand = new Command<string>(async key => await UseTemplate(key));
            // Taken last, after every field and any queued receipts are in place, so an untouched
            // page reports no change.
            _original = State();
        }

        public string Title { get; }
        public string StatusText { get; }
        public bool CanSave => _expense.CanEdit;
        public List<Client> Clients { get; }
        public List<Currency> Currencies { get; }
        public ObservableRangeCollection<ReceiptViewModel> Receipts { get; } = new();

        public DelegateCommand SaveExpenseCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand TemplateCommand { get; }

        /// <summary>
        /// The commissions of the selected client.
        /// </summary>
        public List<Commission> Commissions
        {
            get => _commissions;
            private set => Set(ref _commissions, value);
        }

        public Client SelectedClient
        {
            get => _selectedClient;
            set
            {
                // When Set reports no change, the commission list and the chosen commission are
                // left as they are.
                if (!Set(ref _selectedClient, value)) return;
                Commissions = _allCommissions.Where(c => c.AddressId == value?.Id).ToList();
                // A commission that belongs to another client is cleared, so the client and
                // commission always match.
                if (!Commissions.Contains(SelectedCommission)) SelectedCommission = null;
            }
        }

        public Commission SelectedCommission
        {
            get => _selectedCommission;
            set => Set(ref _selectedCommission, value);
        }

        public Currency SelectedCurrency
        {
            get => _selectedCurrency;
            set => Set(ref _selectedCurrency, value);
        }

        public string AmountString
        {
            get => _amount;
            set => Set(ref _amount, value);
        }

        public DateTime Date
        {
            get => _date;
            set => Set(ref _date, value);
        }

        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }

        public bool ReimbursementToEmployee
        {
            get => _reimbursementToEmployee;
            set => Set(ref _reimbursementToEmployee, value);
        }

        /// <summary>
        /// What keeps the receipts from showing: still loading, or not available offline.
        /// </summary>
        public string ReceiptsInfo
        {
            get => _receiptsInfo;
            private set => Set(ref _receiptsInfo, value);
        }

        /// <summary>
        /// Empty or unparseable text counts as 0, which SaveExpense rejects. Parsing follows the
        /// current culture, so with a comma as decimal separator "1.234,5" reads as 1234.5.
        /// </summary>
        private decimal Amount => decimal.TryParse(AmountString, NumberStyles.Number, CultureInfo.CurrentCulture, out var a) ? a : 0;

        public bool DataChanged() => State() != _original;

        /// <summary>
        /// Receipts enter the snapshot only as two counts: receipts added here (ID 0) and receipts
        /// deleted here. Null values join as empty parts.
        /// </summary>
        private string State() => string.Join("|", SelectedClient?.Id, SelectedCommission?.Id, SelectedCurrency?.Id, AmountString,
            Date, Description, ReimbursementToEmployee, Receipts.Count(r => r.Receipt.Id == 0), _deletedReceipts.Count);

        public async Task SaveExpense()
        {
            // The checks run in this order, and only the first missing field is reported. The
            // amount must be above 0, and at least one receipt, saved or new, must be present.
            var missing = SelectedClient == null ? AppResource.Message_ExpensesDetailClientMissing
                : SelectedCommission == null ? AppResource.Message_ExpensesDetailCommissionMissing
                : Amount <= 0 ? AppResource.Message_ExpensesDetailAmountMissing
                : string.IsNullOrWhiteSpace(Description) ? AppResource.Message_ExpensesDetailDescriptionMissing
                : Receipts.Count == 0 ? AppResource.Message_ExpensesDetailReceiptsMissing
                : null;
            if (missing != null)
            {
                App.Notifier.Error(AppResource.Message_ExpensesDetailErrorTitle, missing);
                return;
            }

            // The values are written into the expense object before saving, so they stay there
            // even if the save throws.
            var expense = _expense.Expense;
            expense.Client = SelectedClient;
            expense.Commission = SelectedCommission;
            expense.CurrencyIsoCode = SelectedCurrency?.IsoCode;
            expense.Amount = Amount;
            expense.Date = ExpensesService.FormatDate(Date);
            expense.Description = Description;
            expense.ReimbursementToEmployee = ReimbursementToEmployee;
            // Set to true without a condition, because the check above requires at least one
            // receipt.
            expense.HasReceipt = true;
            try
            {
                // Only receipts without an ID, meaning those added here, are sent as new, together
                // with the IDs to delete.
                await _expense.Save(Receipts.Where(r => r.Receipt.Id == 0).Select(r => r.Receipt), _deletedReceipts);
            }
            catch (Exception ex)
            {
                // The request stays queued and is uploaded later.
                App.Log("SaveExpense: " + ex.Message);
                App.Notifier.Warning(AppResource.Field_Warning, AppResource.Text_ExpensesFailedUpload);
            }
            // Going back also sets NavigationService.GoingBack, so the page below reloads when it
            // appears.
            await NavigationService.GoBack();
        }

        /// <summary>
        /// Fills in the template's values, or offers to keep the current values as that template.
        /// </summary>
        private async Task UseTemplate(string key)
        {
            // Templates are stored per key: key "F2", for example, reads the setting
            // "ExpenseTemplateF2".
            var template = App.UserSettings.GetSettings("ExpenseTemplate" + key);
            // An empty setting means there is no template yet, including one emptied by
            // ClearTemplate.
            if (string.IsNullOrEmpty(template))
            {
                if (await PageDialogService.ConfirmYesNoAsync(AppResource.Text_ExpensesDetailAddTemplate, AppResource.Text_ExpensesDetailAddTemplateTitle))
                {
                    // Only the editable fields are kept. The date and the receipts are not part of
                    // a template.
                    App.UserSettings.SetSettings("ExpenseTemplate" + key, JsonConvert.SerializeObject(new Expense
                    {
                        Client = SelectedClient, Commission = SelectedCommission, CurrencyIsoCode = SelectedCurrency?.IsoCode,
                        Amount = Amount, Description = Description, ReimbursementToEmployee = ReimbursementToEmployee
                    }));
                }
                return;
            }

            var values = JsonConvert.DeserializeObject<Expense>(template);
            // The client is set first, so the commission is sought among that client's
            // commissions. An ID that is not found gives null.
            SelectedClient = Clients.FirstOrDefault(c => c.Id == values.Client?.Id);
            SelectedCommission = Commissions.FirstOrDefault(c => c.Id == values.Commission?.Id);
            // An unknown currency keeps the current one.
            SelectedCurrency = Currencies.FirstOrDefault(c => c.IsoCode == values.CurrencyIsoCode) ?? SelectedCurrency;
            AmountString = values.Amount == 0 ? string.Empty : values.Amount.ToString(CultureInfo.CurrentCulture);
            Description = values.Description;
            ReimbursementToEmployee = values.ReimbursementToEmployee;
        }

        public void ClearTemplate(string key) => App.UserSettings.SetSettings("ExpenseTemplate" + key, string.Empty);

        /// <summary>
        /// The picture comes from the camera here and from the gallery below. If the user cancels,
        /// the file is null and nothing is added.
        /// </summary>
        public Task TakePicture() => AddReceipt(() => MediaPicker.CapturePhotoAsync());

        public Task PickPicture() => AddReceipt(() => MediaPicker.PickPhotoAsync());

        /// <summary>
        /// Adds the picture, its longer side at most 1280 pixels, as a new receipt.
        /// </summary>
        private async Task AddReceipt(Func<Task<FileResult>> getPicture)
        {
            try
            {
                var file = await getPicture();
                if (file == null) return;

                // The target size is worked out from the file's path before its stream is read,
                // and the bytes are then resized to it.
                var dimensions = Dimensions.Resize(App.ImageResizer.GetImageDimensions(file.FullPath), Constants.SEND_PICTURE_RESOLUTION);
                using var stream = await file.OpenReadAsync();
                using var memory = new MemoryStream();
                await stream.CopyToAsync(memory);
                // The new receipt has ID 0. State, SaveExpense, OnReceiptsLoaded and DeleteReceipt
                // all use that to tell it apart from saved receipts.
                Receipts.Add(new ReceiptViewModel(new Receipt
                {
                    ExpenseId = _expense.Expense.Id,
                    Data = App.ImageResizer.ResizeImage(memory.ToArray(), dimensions),
                    Date = ExpensesService.FormatDate(DateTime.Today)
                }));
            }
            catch (Exception ex)
            {
                App.Log("AddReceipt: " + ex.Message);
                App.Notifier.Error(AppResource.Field_Error, AppResource.Error_LoadingPicture);
            }
        }

        /// <summary>
        /// The receipts saved for this expense (from the local copy while offline); null for a new
        /// expense or when they cannot be loaded.
        /// </summary>
        public async Task<List<Receipt>> GetReceipts()
        {
            // A new expense has nothing saved on the server, so no request is made and
            // ReceiptsInfo stays as it is.
            if (_expense.Expense.Id == 0) return null;

            // Set before the request. A successful load is followed by OnReceiptsLoaded, which
            // clears or replaces this text.
            ReceiptsInfo = AppResource.Text_ExpensesDetailLoadingReceipts;
            try
            {
                var request = ExpensesService.NewRequest<GetExpenseReceiptsRequest>();
                request.ExpenseId = _expense.Expense.Id;
                return await Actions.GetExpenseReceipts(request);
            }
            catch (Exception ex)
            {
                App.Log("GetReceipts: " + ex.Message);
                ReceiptsInfo = AppResource.Text_ExpensesDetailLoadingReceiptsOffline;
                return null;
            }
        }

        /// <summary>
        /// Shows the loaded receipts, less those removed here, and keeps the ones added here.
        /// </summary>
        public void OnReceiptsLoaded(List<Receipt> receipts)
        {
            // Saved receipts come first, minus those deleted here in the meantime, followed by the
            // ones added here, which the replace would otherwise drop. For example, saved 1, 2 and
            // 3 with 2 deleted and one new receipt gives 1, 3, new.
            Receipts.ReplaceRange(receipts.Where(r => !_deletedReceipts.Contains(r.Id)).Select(r => new ReceiptViewModel(r))
                .Concat(Receipts.Where(r => r.Receipt.Id == 0)));
            // An empty result for an expense marked as having receipts means they could not be
            // shown, so the offline note is kept.
            ReceiptsInfo = receipts.Count == 0 && _expense.Expense.HasReceipt ? AppResource.Text_ExpensesDetailLoadingReceiptsOffline : string.Empty;
        }

        public void DeleteReceipt(ReceiptViewModel receipt)
        {
            // Only saved receipts need deleting on the server. A new receipt is simply dropped
            // from the list.
            if (receipt.Receipt.Id != 0) _deletedReceipts.Add(receipt.Receipt.Id);
            Receipts.Remove(receipt);
        }

        /// <summary>
        /// Any status not listed here shows the draft text.
        /// </summary>
        internal static string StatusName(ExpenseStatus status) => status switch
        {
            ExpenseStatus.Offline => AppResource.Text_ExpensesDetailStatusOffline,
            ExpenseStatus.Waiting => AppResource.Text_ExpensesDetailStatusWaiting,
            ExpenseStatus.Approved => AppResource.Text_ExpensesDetailStatusApproved,
            ExpenseStatus.Refused => AppResource.Text_ExpensesDetailStatusRefused,
            _ => AppResource.Text_ExpensesDetailStatusDraft
        };
    }
}

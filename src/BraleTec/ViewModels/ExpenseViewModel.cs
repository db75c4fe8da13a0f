using AutoMapper;
using BraleTec.Resources;
using BraleTec.RestService;
using BraleTec.Services;
using GartaRio.Model;
using GartaRio.Requests;

namespace BraleTec.ViewModels
{
    /// <summary>
    /// An expense of the list; saving maps it onto the insert or update request.
    /// </summary>
    public class ExpenseViewModel
    {
        private static readonly IMapper Mapper = new MapperConfiguration(c =>
        {
            c.CreateMap<Expense, InsertExpenseRequest>()
                .ForMember(r => r.AddressId, o => o.MapFrom(e => e.Client.Id))
                .ForMember(r => r.Identifier, o => o.MapFrom(e => e.ExpenseGuid == null ? Guid.Empty : Guid.Parse(e.ExpenseGuid)))
                .ForMember(r => r.Receipts, o => o.Ignore());
            c.CreateMap<Expense, UpdateExpenseRequest>()
                .IncludeBase<Expense, InsertExpenseRequest>()
                .ForMember(r => r.ExpenseId, o => o.MapFrom(e => e.Id))
                .ForMember(r => r.ReceiptsToBeDeleted, o => o.Ignore());
        }).CreateMapper();

        public ExpenseViewModel(Expense expense)
        {
            Expense = expense;
        }

        public Expense Expense { get; }

        public string AmountText => $"{Expense.Amount:N2} {Expense.CurrencyIsoCode}";

        /// <summary>
        /// A trip with neither end nor total is still in progress.
        /// </summary>
        public string KmsText => Expense.CarEndKm == 0 && Expense.CarKms == 0
            ? AppResource.Text_ExpensesKmsInProgress
            : $"{Expense.CarKms} {AppResource.Text_ExpensesListKmsPlural}";

        /// <summary>
        /// Approved and refused expenses are final.
        /// </summary>
        public bool CanEdit => Expense.Status != ExpenseStatus.Approved && Expense.Status != ExpenseStatus.Refused;

        /// <summary>
        /// Submits the expense for approval: inserted when it has no id yet, updated otherwise,
        /// with the new receipts and the ids of the removed ones.
        /// </summary>
        public Task<int> Save(IEnumerable<Receipt> newReceipts = null, List<int> deletedReceipts = null)
        {
            Expense.Status = ExpenseStatus.Waiting;
            var receipts = newReceipts?.Select(r => new ReceiptData
            {
                ExpenseId = Expense.Id, Data = Convert.ToBase64String(r.Data), Date = r.Date
            }).ToList();

            if (Expense.Id == 0)
            {
                var insert = Mapper.Map(Expense, ExpensesService.NewRequest<InsertExpenseRequest>());
                insert.Receipts = receipts;
                return Actions.InsertExpense(insert, Expense);
            }

            var update = Mapper.Map(Expense, ExpensesService.NewRequest<UpdateExpenseRequest>());
            update.Receipts = receipts;
            update.ReceiptsToBeDeleted = deletedReceipts;
            return Actions.UpdateExpense(update, Expense);
        }
    }
}

using AutoMapper;
using BraleTec.Interface;
using GartaRio.Helpers;
using GartaRio.Model;

namespace BraleTec.Services
{
    /// <summary>
    /// Adapts the static core expense service to IExpenseService, turning failed results into
    /// exceptions.
    /// </summary>
    public class ExpenseService : IExpenseService
    {
        private readonly IMapper _mapper;

        public ExpenseService(IMapper mapper)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Returns the Id of the expense the core service created, not the one passed in.
        /// </summary>
        public async Task<int> CreateExpenseAsync(Expense expense, string login, string token, CancellationToken cancellationToken)
        {
            var result = await GartaRio.Services.ExpenseService.CreateExpenseAsync(
                expense, login, token, cancellationToken
            );

            // A failed result becomes an exception carrying the service's message, so callers
            // never get an Id from a failure.
            if (!result.IsSuccess) throw new InvalidOperationException(result.ErrorMessage);

            return result.Value.Id;
        }

        public async Task<Expense> GetExpenseAsync(int id, string login, string token, CancellationToken cancellationToken)
        {
            // The core service takes the id as a string.
            var result = await GartaRio.Services.ExpenseService.GetExpenseAsync(
                id.ToString(), login, token, cancellationToken
            );

            if (!result.IsSuccess) throw new InvalidOperationException(result.ErrorMessage);

            return result.Value;

        }

        public async Task<ObservableRangeCollection<Expense>> GetExpensesAsync(
            string? login,
            string token,
            CancellationToken cancellationToken,
            int offset = 0,        // nombre d'éléments à ignorer
            int limit = int.MaxValue // nombre maximum d'éléments à retourner
        )
        {
            // The whole list is fetched every time; offset and limit only trim it here in memory.
            var result = await GartaRio.Services.ExpenseService.GetListExpensesAsync(
                login, token, cancellationToken
            );

            if (!result.IsSuccess) throw new InvalidOperationException(result.ErrorMessage);

            // The full list is sorted before Skip/Take, so pages follow one order: ascending by
            // date, ties broken by description descending.
            IQueryable<Expense> query = result.Value.AsQueryable().OrderBy(e => e.Date).ThenByDescending(e => e.Description);

            // A zero or negative offset skips nothing. For example, offset 20 with limit 10 yields
            // items 21 to 30 of the sorted list.
            if (offset > 0)
                query = query.Skip(offset);

            // int.MaxValue means no limit, so Take is left out and every remaining item comes
            // back.
            if (limit < int.MaxValue)
                query = query.Take(limit);

            return new ObservableRangeCollection<Expense>(query.ToList());
        }

    }
}

/*
 * Declares asynchronous expense operations. Create returns the new expense's id, get fetches one
 * expense by id, and list returns a collection. Each call takes a login, a token and a
 * cancellation token.
 */
using GartaRio.Helpers;
using GartaRio.Model;
using GartaRio.Services;

namespace BraleTec.Interface
{
    public interface IExpenseService
    {
        Task<int> CreateExpenseAsync(Expense expense, string login, string token, CancellationToken cancellationToken);
        Task<Expense> GetExpenseAsync(int id, string login, string token, CancellationToken cancellationToken);

        /// <summary>
        /// Login may be null here, unlike the other calls; the defaults ask for no skipping and no
        /// limit.
        /// </summary>
        Task<ObservableRangeCollection<Expense>> GetExpensesAsync(
            string? login,
            string token,
            CancellationToken cancellationToken,
            int offset = 0,        // nombre d'éléments à ignorer
            int limit = int.MaxValue // nombre maximum d'éléments à retourner
        );

    }
}

/*
 * An expense as read back for display: an optional client and commission, an amount in a currency
 * named by ISO code, a status, receipts and car mileage fields.
 */
namespace GartaRio.Model
{
    public class Expense
    {
        public int Id { get; set; }
        public string? ExpenseGuid { get; set; }
        public string? Date { get; set; }
        public Client? Client { get; set; }
        public Commission? Commission { get; set; }
        public string? ExpenseType { get; set; }
        public string? CurrencyIsoCode { get; set; }
        /// <summary>
        /// Defaults to zero, and decimal keeps currency amounts exact.
        /// </summary>
        public decimal Amount { get; set; } = 0;
        public string? Description { get; set; }
        public ExpenseStatus Status { get; set; }
        public bool HasReceipt { get; set; }
        public bool ReimbursementToEmployee { get; set; }
        public List<Receipt>? Receipts { get; set; }
        public int CarId { get; set; }
        /// <summary>
        /// The class does not compute CarKms from the start and end readings, so each of the three
        /// is set on its own.
        /// </summary>
        public int CarStartKm { get; set; }
        public int CarEndKm { get; set; }
        public int CarKms { get; set; }
    }
}

/*
 * Carries a new expense to the server with the commission and address as ids, plus the amount,
 * currency code, status, car mileage and receipts whose content travels as text.
 */
using GartaRio.Model;

namespace GartaRio.Requests;

public class InsertExpenseRequest : RequestBase
{
    public Guid Identifier { get; set; }
    /// <summary>
    /// Plain ids take the place of the Client and Commission objects that Expense holds.
    /// </summary>
    public int CommissionId { get; set; }
    public int AddressId { get; set; }
    public string? Date { get; set; }
    public string? Description { get; set; }
    public ExpenseStatus Status { get; set; }
    /// <summary>
    /// Defaults to zero when the caller does not set it.
    /// </summary>
    public decimal Amount { get; set; } = 0;
    public string? CurrencyIsoCode { get; set; }
    public bool ReimbursementToEmployee { get; set; }
    /// <summary>
    /// ReceiptData holds its content as a string, unlike the byte array in Receipt, so receipt
    /// bytes have to be turned into text before sending.
    /// </summary>
    public List<ReceiptData>? Receipts { get; set; }
    public string? ExpenseType { get; set; }
    public int CarId { get; set; }
    public int CarStartKm { get; set; }
    public int CarEndKm { get; set; }
    public int CarKms { get; set; }
}
/// <summary>
/// The request-side form of a receipt, with Id and ExpenseId matching Receipt.
/// </summary>
public class ReceiptData
{
    public int Id { get; set; }
    public int ExpenseId { get; set; }
    public string? Data { get; set; }
    public string? Date { get; set; }
}

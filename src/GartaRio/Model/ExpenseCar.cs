/*
 * A car registered to an employee through EmployeeId, with its own status, for use on mileage
 * expenses.
 */
namespace GartaRio.Model;

public class ExpenseCar
{
    public int Id { get; set; }
    public int EmployeeId { get; set; }
    public string? CarGuid { get; set; }
    public ExpenseStatus Status { get; set; }

    public string Registration { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Joins Description and Registration; for example "Van" and "AB-123" give "Van - AB-123".
    /// </summary>
    public string FullDescription => Description + " - " + Registration;
}

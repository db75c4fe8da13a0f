/*
 * Expense states with fixed integer values; Offline is the only negative one.
 */
namespace GartaRio.Model {
    
    
    public enum ExpenseStatus : int {
        
        Offline = -1,
        
        NotSet = 0,
        
        Waiting = 1,
        
        Approved = 2,
        
        Refused = 3,
        
        Draft = 4,
    }
}

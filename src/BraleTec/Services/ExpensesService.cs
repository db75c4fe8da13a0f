using System.Globalization;
using BraleTec.Resources;
using BraleTec.RestService;
using GartaRio.Model;
using GartaRio.Requests;

namespace BraleTec.Services
{
    /// <summary>
    /// Expense data of the logged-in user. The helper lists and cars are loaded once online and
    /// kept until ClearExpensesLists (at login); lists read offline are read again at the next load.
    /// </summary>
    public static class ExpensesService
    {
        public const string DateFormat = "yyyy-MM-dd";

        public static ExpensesHelperLists HelperLists { get; private set; }
        public static List<ExpenseCar> Cars { get; private set; }
        private static bool _listsReadOffline;

        /// <summary>
        /// A request carrying the credentials of SessionObject.WSLogin.
        /// </summary>
        public static T NewRequest<T>() where T : RequestBase, new()
        {
            var login = SessionObject.Instance.WSLogin;
            return new T { UserInitials = login?.Initials, UserPasswordHash = login?.PasswordHash };
        }

        public static string FormatDate(DateTime date) => date.ToString(DateFormat, CultureInfo.InvariantCulture);

        public static DateTime ParseDate(string date) =>
            DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : DateTime.Today;

        /// <summary>
        /// The company's UseExpenses setting, kept in the user setting "UseExpenses", which answers
        /// when the service cannot be asked.
        /// </summary>
        public static async Task<bool> ExpensesAllowed()
        {
            try
            {
                var request = NewRequest<GetCompanySettingsRequest>();
                request.AppCode = SessionObject.Instance.WSLogin?.AppCode;
                request.CompanyNumber = SessionObject.Instance.WSLogin?.CompanyNumber;
                request.LanguageCode = App.UserSettings.GetSettings("Culture");
                var info = await Actions.GetCompanySettings(request);
                App.UserSettings.SetSettings("UseExpenses", info.UseExpenses ? "1" : "0");
            }
            catch (Exception ex)
            {
                App.Log("ExpensesAllowed: " + ex.Message);
            }
            return App.UserSettings.GetSettings("UseExpenses") == "1";
        }

        /// <summary>
        /// Expenses of the user from one date to the other; on failure the user is told and null is
        /// returned.
        /// </summary>
        public static async Task<EmployeeInfo> LoadUserExpenses(DateTime from, DateTime to)
        {
            try
            {
                var request = NewRequest<GetUserExpensesRequest>();
                request.AppCode = SessionObject.Instance.WSLogin?.AppCode;
                request.CompanyNumber = SessionObject.Instance.WSLogin?.CompanyNumber;
                request.StartDate = FormatDate(from);
                request.EndDate = FormatDate(to);
                return await Actions.GetUserExpenses(request);
            }
            catch (Exception ex)
            {
                App.Log("LoadUserExpenses: " + ex.Message);
                App.Notifier.Error(AppResource.Field_Error, AppResource.Message_ExpensesFailedLoading);
                return null;
            }
            finally
            {
                Parameters.Instance.IsLoading = string.Empty;
            }
        }

        /// <summary>
        /// Loads the clients, commissions, currencies and the user's cars unless already loaded online.
        /// </summary>
        public static async Task<bool> LoadHelperLists()
        {
            try
            {
                if (HelperLists == null || _listsReadOffline)
                {
                    var online = Actions.HasInternet();
                    var request = NewRequest<GetExpensesHelperListsRequest>();
                    request.AppCode = SessionObject.Instance.WSLogin?.AppCode;
                    request.CompanyNumber = SessionObject.Instance.WSLogin?.CompanyNumber;
                    HelperLists = await Actions.GetExpensesHelperLists(request);
                    _listsReadOffline = !online;
                    Cars = null;
                }
                Cars ??= await Actions.GetUserCars(NewRequest<GetUserCarsRequest>());
                return true;
            }
            catch (Exception ex)
            {
                App.Log("LoadHelperLists: " + ex.Message);
                App.Notifier.Error(AppResource.Field_Error, AppResource.Message_ExpensesFailedLoading);
                return false;
            }
        }

        public static void ClearExpensesLists()
        {
            HelperLists = null;
            Cars = null;
        }
    }
}

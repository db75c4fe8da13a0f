using System.Net.Http.Headers;
using Newtonsoft.Json;
using BraleTec.Control;
using BraleTec.Helpers;
using BraleTec.Model;
using BraleTec.Services;
using GartaRio.Model;
using GartaRio.Requests;

namespace BraleTec.RestService
{
    /// <summary>
    /// Class Actions.
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// Connectivity service.
        /// </summary>
        private static IConnectivityService _connectivityService;

        /// <summary>
        /// Is this service currently uploading expense requests.</summary>
        private static bool _uploadingOfflineRecords;

        /// <summary>
        /// Init function.
        /// </summary>
        /// <param name="connectivityService">The connectivity service.</param>
        public static void Init(IConnectivityService connectivityService)
        {
            _connectivityService = connectivityService;
        }

        public static bool HasInternet() => _connectivityService.HasInternet();

        /// <summary>
        /// Online, pending offline requests are uploaded before the server is read, so the reply
        /// already holds the locally recorded changes. Offline, the last saved copy is returned, or
        /// a placeholder named "OFFLINE" if none was ever saved.
        /// </summary>
        public static async Task<CompanyInfo> GetCompanySettings(GetCompanySettingsRequest request)
        {
            if (_connectivityService.HasInternet())
            {
                // The result of UploadOfflineRecords is ignored, so the read goes ahead even when
                // some requests stay queued.
                if (OfflineDataController.HasOfflineExpenseRequests()) await UploadOfflineRecords();
                var info = await RestServiceHelper.PostAsync<CompanyInfo>("GetCompanySettings",
                    JsonConvert.SerializeObject(request));
                OfflineDataController.SaveCompanyInfo(info);
                return info;
            }
            return OfflineDataController.GetCompanyInfo() ?? new CompanyInfo {Name = "OFFLINE"};
        }

        public static async Task<ExpensesHelperLists> GetExpensesHelperLists(
            GetExpensesHelperListsRequest request)
        {
            if (_connectivityService.HasInternet())
            {
                if (OfflineDataController.HasOfflineExpenseRequests()) await UploadOfflineRecords();
                var results = await RestServiceHelper.PostAsync<ExpensesHelperLists>("GetExpensesHelperLists", JsonConvert.SerializeObject(request));

                // The lists are saved on a worker thread, which keeps the database writes off the
                // calling thread.
                await Task.Run(() =>
                {
                    OfflineDataController.SaveList(results.Clients);
                    OfflineDataController.SaveList(results.Commissions);
                    OfflineDataController.SaveList(results.Currencies);
                    OfflineDataController.SaveList(results.Cars);
                });
                return results;
            }
            // Offline, the four lists are read from local storage by type name, so they match what
            // the last online call saved.
            return new ExpensesHelperLists
            {
                Clients = OfflineDataController.GetList<Client>(nameof(Client)),
                Commissions = OfflineDataController.GetList<Commission>(nameof(Commission)),
                Currencies = OfflineDataController.GetList<Currency>(nameof(Currency)),
                Cars = OfflineDataController.GetList<ExpenseCar>(nameof(ExpenseCar))
            };
        }

        public static async Task<EmployeeInfo> GetUserExpenses(GetUserExpensesRequest request)
        {
            if (_connectivityService.HasInternet())
            {
                if (OfflineDataController.HasOfflineExpenseRequests()) await UploadOfflineRecords();
                var exp = await RestServiceHelper.PostAsync<EmployeeInfo>("GetUserExpenses", JsonConvert.SerializeObject(request));

                // Receipts are cleared before the expenses are saved locally, so receipts are only
                // stored through GetExpenseReceipts.
                foreach (var expense in exp.Expenses)
                {
                    expense.Receipts = new List<Receipt>();
                }
                OfflineDataController.SaveUserExpenses(exp);
                return exp;
            }

            // An empty EmployeeInfo is returned when nothing was saved, so callers never receive
            // null while offline.
            return OfflineDataController.GetUserExpenses() ?? new EmployeeInfo();
        }

        public static async Task<List<Receipt>> GetExpenseReceipts(GetExpenseReceiptsRequest request)
        {
            if (_connectivityService.HasInternet())
            {
                if (OfflineDataController.HasOfflineExpenseRequests()) await UploadOfflineRecords();
                var retList = await RestServiceHelper.PostAsync<List<Receipt>>("GetExpenseReceipts", JsonConvert.SerializeObject(request));
                OfflineDataController.SaveExpenseReceipts(retList);
                return retList;
            }

            return OfflineDataController.GetExpenseReceipts(request.ExpenseId);
        }

        /// <summary>
        /// The request is saved locally before it is sent, so a failure during the post still
        /// leaves it queued for UploadOfflineRecords. The new GUID ties the queued request to the
        /// expense for the later delete; an expense still queued keeps its GUID, and its queued
        /// request is replaced.
        /// </summary>
        public static async Task<int> InsertExpense(InsertExpenseRequest request, Expense expense)
        {
            bool isOnline = _connectivityService.HasInternet();
            var queued = GetExpenseRequestSavedOffline(expense.ExpenseGuid);
            if (queued != null) OfflineDataController.DeleteOfflineExpenseData(queued.Identifier);
            request.Identifier = queued == null ? Guid.NewGuid() : new Guid(queued.Identifier);
            expense.ExpenseGuid = request.Identifier.ToString();
            // The status records whether the expense was created while offline.
            expense.Status = isOnline ? ExpenseStatus.Waiting : ExpenseStatus.Offline;

            var retId = OfflineDataController.SaveExpenseRequest("InsertExpense", request, expense);
            if (isOnline)
            {
                // The returned id replaces the local id. A value of zero or less keeps the queued
                // copy for a later retry.
                retId = await RestServiceHelper.PostAsync<int>("InsertExpense",
                    JsonConvert.SerializeObject(request));

                // Only delete the offline-request if it was successfully uploaded.
                if (retId > 0) OfflineDataController.DeleteOfflineExpenseData(expense.ExpenseGuid);
            }

            return retId;
        }

        /// <summary>
        /// UpdateExpense follows the same save-then-post order as InsertExpense but keeps the
        /// existing GUID, because the expense already has one.
        /// </summary>
        public static async Task<int> UpdateExpense(UpdateExpenseRequest request, Expense expense)
        {
            var retId = OfflineDataController.SaveExpenseRequest("UpdateExpense", request, expense);
            if (_connectivityService.HasInternet())
            {
                retId = await RestServiceHelper.PostAsync<int>("UpdateExpense",
                    JsonConvert.SerializeObject(request));

                // Only delete the offline-request if it was successfully uploaded.
                if (retId > 0) OfflineDataController.DeleteOfflineExpenseData(expense.ExpenseGuid);
            }

            return retId;
        }

        /// <summary>
        /// Delete an expense.
        /// </summary>
        /// <param name="expenseId">Expense ID.</param>
        /// <param name="expenseGuid">Expense GUID.</param>
        /// <returns>Task.</returns>
        public static async Task DeleteExpense(int expenseId, string expenseGuid)
        {
            // The GUID string must be in a valid format, or the Guid constructor throws before
            // anything is saved.
            var request = new DeleteExpenseRequest { ExpenseId = expenseId, Identifier = new Guid(expenseGuid), UserInitials = SessionObject.Instance.WSLogin.Initials, UserPasswordHash = SessionObject.Instance.WSLogin.PasswordHash };
            var ret = OfflineDataController.SaveDeleteExpenseRequest(nameof(DeleteExpense), request);
            if (_connectivityService.HasInternet())
            {
                await RestServiceHelper.PostAsync<bool>("DeleteExpense",
                    JsonConvert.SerializeObject(request));
                // Local data is removed whenever the delete request was saved, whatever the server
                // returned.
                if (ret > 0) OfflineDataController.DeleteOfflineExpenseData(expenseGuid);
            }
        }

        /// <summary>
        /// Search a saved offline expense request for a given identifier.
        /// </summary>
        /// <param name="identifier">The identifier to search for.</param>
        /// <returns>ExpenseOfflineRequest found in database or null.</returns>
        public static ExpensesOfflineRequest GetExpenseRequestSavedOffline(string identifier)
        {
            return OfflineDataController.GetExpenseRequests().FirstOrDefault(r => r.Identifier == identifier);
        }

        /// <summary>
        /// Upload all locally saved Offline-Expenses to the server.
        /// This function will return true, if all offline expenses were uploaded, false otherwise.
        /// </summary>
        /// <returns>Task{bool}. True when upload was successful, false otherwise.</returns>
        public static async Task<bool> UploadOfflineRecords()
        {
            // prevent multiple threads to upload data simultaneously
            if (_uploadingOfflineRecords) return false;

            _uploadingOfflineRecords = true;
            var offlineRecords = OfflineDataController.GetExpenseRequests();
            // Requests are sent in the order they are stored. The first failure stops the loop,
            // and all later requests stay queued.
            foreach (var request in offlineRecords)
            {
                try
                {
                    string data;
                    // Each request is deserialized into its own type and serialized again, so the
                    // posted JSON has that type's shape.
                    if (request.Name == nameof(UpdateExpense))
                        data = JsonConvert.SerializeObject(
                            JsonConvert.DeserializeObject<UpdateExpenseRequest>(request.Data));
                    else if (request.Name == nameof(InsertExpense))
                        data = JsonConvert.SerializeObject(
                            JsonConvert.DeserializeObject<InsertExpenseRequest>(request.Data));
                    else if (request.Name == nameof(DeleteExpense))
                        data = JsonConvert.SerializeObject(
                            JsonConvert.DeserializeObject<DeleteExpenseRequest>(request.Data));
                    else
                        throw new NotSupportedException($"{request.Name} not supported (UploadOfflineRecords).");

                    var retId = await RestServiceHelper.PostAsync<object>(request.Name, data);

                    // A request the server answers with zero or less stays queued and is sent
                    // again next time, yet the loop goes on. A delete answers true or false and,
                    // as online, is done whatever the answer.
                    if (request.Name == nameof(DeleteExpense) || Convert.ToInt32(retId) > 0) OfflineDataController.DeleteOfflineExpenseData(request.Identifier);
                }
                catch
                {
                    // The flag must be cleared on every exit, or all later uploads would return
                    // false at once.
                    _uploadingOfflineRecords = false;
                    return false;
                }
            }

            _uploadingOfflineRecords = false;
            return true;
        }

        public static async Task<List<ExpenseCar>> GetUserCars(GetUserCarsRequest request)
        {
            if (_connectivityService.HasInternet())
            {
                if (OfflineDataController.HasOfflineExpenseRequests()) await UploadOfflineRecords();
                var list = await RestServiceHelper.PostAsync<List<ExpenseCar>>("GetUserCars", JsonConvert.SerializeObject(request));
                OfflineDataController.SaveUserCars(list);
                return list;
            }

            return OfflineDataController.GetUserCars();
        }

        /// <summary>
        /// InsertCar uses the same queue-first order as InsertExpense, with the car's GUID as the
        /// key for the later delete.
        /// </summary>
        public static async Task<int> InsertCar(InsertCarRequest request, ExpenseCar car)
        {
            bool isOnline = _connectivityService.HasInternet();
            request.Identifier = Guid.NewGuid();
            car.CarGuid = request.Identifier.ToString();
            car.Status = isOnline ? ExpenseStatus.Waiting : ExpenseStatus.Offline;

            var retId = OfflineDataController.SaveCarRequest("InsertCar", request, car);
            if (isOnline)
            {
                retId = await RestServiceHelper.PostAsync<int>("InsertCar", JsonConvert.SerializeObject(request));

                // Only delete the offline-request if it was successfully uploaded.
                if (retId > 0) OfflineDataController.DeleteOfflineExpenseData(car.CarGuid);
            }

            return retId;
        }
    }

    /// <summary>
    /// Class CompanyInfo.
    /// </summary>
    public class CompanyInfo
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the use expenses.
        /// </summary>
        /// <value>The use expenses.</value>
        public bool UseExpenses { get; set; }
    }
}

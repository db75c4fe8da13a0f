/*
 * Wraps the app's local SQLite database. Each public method opens its own connection to
 * App.DeviceSystem.GetDBPath() and disposes it, except the Query… methods that take a connection
 * from the caller. Queued web-service actions are WSAction rows, and payload rows point back to
 * them through their Action column; the Delete…WsActions methods remove both. Key/value rows hold
 * single values and JSON caches (company info, lists, expenses, receipts, cars). Offline expense
 * changes go both into the request queue and into the cached EmployeeInfo, so the cached list
 * shows them before they are uploaded. InitializeOfflineDb creates the tables the other methods
 * use.
 */
using System.Globalization;
using Newtonsoft.Json;
using SQLite;
using BraleTec.Model;
using BraleTec.RestService;
using GartaRio.Model;
using GartaRio.Requests;

namespace BraleTec.Control
{
    /// <summary>
    /// The app's local SQLite store: the offline queue, key/value pairs, saved parameters and the
    /// expense caches and queue.
    /// </summary>
    public static class OfflineDataController
    {
        /// <summary>
        /// A new connection on every call; every caller wraps it in using, so no connection is
        /// shared between methods.
        /// </summary>
        private static SQLiteConnection Open() => new SQLiteConnection(App.DeviceSystem.GetDBPath());

        /// <summary>
        /// The tables ResetOfflineData clears. UserParamsOfflineData is not among them, so saved
        /// parameters survive that reset and are cleared only by ResetUserParams.
        /// </summary>
        private static readonly Type[] OfflineTables =
        {
            typeof(WSAction), typeof(ComeOfflineData), typeof(GoOfflineData), typeof(ComeBDEOfflineData),
            typeof(GoBDEOfflineData), typeof(RemarkOfflineData), typeof(SendEventInfoPictureOfflineData),
            typeof(ExpensesOfflineRequest), typeof(CarOfflineRequest), typeof(KeyValueOfflineData),
            typeof(WorksOfflineData), typeof(CommissionsOfflineData), typeof(RolesOfflineData)
        };

        public static void InitializeOfflineDb()
        {
            using var db = Open();
            // Creates the tables that are missing; tables that already exist keep their rows.
            db.CreateTables(CreateFlags.None, OfflineTables);
            db.CreateTable<UserParamsOfflineData>();
        }

        public static void ResetOfflineData()
        {
            using var db = Open();
            // GetMapping turns each runtime Type into the table mapping that this DeleteAll
            // overload needs, because the generic DeleteAll<T> needs the type at compile time.
            foreach (var table in OfflineTables)
                db.DeleteAll(db.GetMapping(table));
        }

        public static void ResetUserParams()
        {
            using var db = Open();
            db.DeleteAll<UserParamsOfflineData>();
        }

        #region Offline queue

        /// <summary>
        /// In insertion order, so the last row is the one inserted last.
        /// </summary>
        public static List<WSAction> QueryWsActions(this SQLiteConnection db) =>
            db.Table<WSAction>().OrderBy(a => a.Id).ToList();

        /// <summary>
        /// This method and the next two return the highest Id in their table, or 0 when the table
        /// is empty, because FirstOrDefault gives null and ?? replaces it.
        /// </summary>
        public static int QueryLastComeOfflineData(SQLiteConnection db) =>
            db.Table<ComeOfflineData>().OrderByDescending(c => c.Id).FirstOrDefault()?.Id ?? 0;

        public static int QueryLastComeBdeOfflineData(SQLiteConnection db) =>
            db.Table<ComeBDEOfflineData>().OrderByDescending(c => c.Id).FirstOrDefault()?.Id ?? 0;

        public static int QueryLastRemarkOfflineData(SQLiteConnection db) =>
            db.Table<RemarkOfflineData>().OrderByDescending(r => r.Id).FirstOrDefault()?.Id ?? 0;

        /// <summary>
        /// Payload rows belong to a WSAction through Action. This method and the next four return
        /// every row for one action id, or an empty list.
        /// </summary>
        public static List<ComeOfflineData> QueryComeOfflineData(SQLiteConnection db, int actionId) =>
            db.Table<ComeOfflineData>().Where(c => c.Action == actionId).ToList();

        public static List<GoOfflineData> QueryGoOfflineData(SQLiteConnection db, int actionId) =>
            db.Table<GoOfflineData>().Where(g => g.Action == actionId).ToList();

        public static List<ComeBDEOfflineData> QueryComeBdeOfflineData(SQLiteConnection db, int actionId) =>
            db.Table<ComeBDEOfflineData>().Where(c => c.Action == actionId).ToList();

        public static List<GoBDEOfflineData> QueryGoBdeOfflineData(SQLiteConnection db, int actionId) =>
            db.Table<GoBDEOfflineData>().Where(g => g.Action == actionId).ToList();

        public static List<RemarkOfflineData> QueryRemarkOfflineData(SQLiteConnection db, int actionId) =>
            db.Table<RemarkOfflineData>().Where(r => r.Action == actionId).ToList();

        /// <summary>
        /// Pictures hang off a remark through RemarkID, not off the action, so pass a
        /// RemarkOfflineData Id here.
        /// </summary>
        public static List<SendEventInfoPictureOfflineData> QuerySendEventInfoPictureOfflineData(int remarkId)
        {
            using var db = Open();
            return db.Table<SendEventInfoPictureOfflineData>().Where(p => p.RemarkID == remarkId).ToList();
        }

        /// <summary>
        /// Each of these removes one action's payload rows and its WSAction row. The table names
        /// come from nameof, so each class name must also be its table name.
        /// </summary>
        public static void DeleteComeWsActions(int actionId) => DeleteAction(actionId, nameof(ComeOfflineData));
        public static void DeleteGoWsActions(int actionId) => DeleteAction(actionId, nameof(GoOfflineData));
        public static void DeleteComeBdeWsActions(int actionId) => DeleteAction(actionId, nameof(ComeBDEOfflineData));
        public static void DeleteGoBdeWsActions(int actionId) => DeleteAction(actionId, nameof(GoBDEOfflineData));

        /// <summary>
        /// Removes the remark's picture rows too; the picture files stay for the upload.
        /// </summary>
        public static void DeleteRemarkWsActions(int actionId) => DeleteAction(actionId, nameof(RemarkOfflineData),
            "DELETE FROM SendEventInfoPictureOfflineData WHERE RemarkID IN (SELECT Id FROM RemarkOfflineData WHERE Action = ?)");

        /// <summary>
        /// The steps run in order: the dependent rows go first, because their subquery finds
        /// remarks through the Action column and would match nothing once the remark rows were
        /// deleted; then the payload rows; then the WSAction, deleted by primary key, so actionId
        /// is the WSAction Id.
        /// </summary>
        private static void DeleteAction(int actionId, string payloadTable, string deleteDependent = null)
        {
            using var db = Open();
            if (deleteDependent != null) db.Execute(deleteDependent, actionId);
            db.Execute("DELETE FROM " + payloadTable + " WHERE Action = ?", actionId);
            db.Delete<WSAction>(actionId);
        }

        #endregion

        #region Saved parameters

        /// <summary>
        /// Adds a row with the given values; the service address, test mode, GPS accuracy and role
        /// name come from Parameters.Instance, so they survive a restart too.
        /// </summary>
        public static void SaveParamsOfflineData(bool active, int bdeActive, int mode, bool additionsAllowed,
            bool analysesAllowed, int trackingIntervall, bool scannerEnabled, string annotation, bool isOpenBDE,
            bool bdeAllowed, bool bdeTimeEditAllowed, string bdeLastWorkCode, string bdeLastCommissionNumber,
            int maxPictureCount, int pzeId, int bdeId, bool isPZEIDOffline, bool isBDEIDOffline, int lastSendedPZEID,
            int lastSendedBDEID, bool gpsActive, bool bdePlannedDropdownEnabled, int currentRole)
        {
            // Always inserts, so each save adds a row; ReloadParameters reads the one with the
            // highest Id. Saved records the local time of the save.
            var p = Parameters.Instance;
            using var db = Open();
            db.Insert(new UserParamsOfflineData
            {
                Active = active, BDEActive = bdeActive, Mode = mode, AdditionsAllowed = additionsAllowed,
                AnalysesAllowed = analysesAllowed, Trackingintervall = trackingIntervall, ScannerEnabled = scannerEnabled,
                Annotation = annotation, IsOpenBDE = isOpenBDE, BDEAllowed = bdeAllowed, BDETimeEditAllowed = bdeTimeEditAllowed,
                BDELastWorkCode = bdeLastWorkCode, BDELastCommissionNumber = bdeLastCommissionNumber,
                MaxPictureCount = maxPictureCount, PZEID = pzeId, BDEID = bdeId, IsPZEIDOffline = isPZEIDOffline,
                IsBDEIDOffline = isBDEIDOffline, LastSendedPZEID = lastSendedPZEID, LastSendedBDEID = lastSendedBDEID,
                GPSActive = gpsActive, BdePlannedDropdownEnabled = bdePlannedDropdownEnabled, CurrentRole = currentRole,
                GPSMinAccuracy = p.GPSMinAccuracy, CurrentRoleName = p.CurrentRoleName, WebServiceUri = p.WebServiceUri,
                TestMode = p.TestMode, Saved = DateTime.Now
            });
        }

        #endregion

        #region Key/value

        /// <summary>
        /// Save runs synchronously before this returns. Because the method is async, an exception
        /// is stored in the returned task instead of being thrown at the call.
        /// </summary>
        public static async Task SaveKeyValue(string key, string value) => Save(key, value);

        /// <summary>
        /// Written with the invariant culture so that GetKeyInt32Value parses it the same way; for
        /// example, -5 is stored as "-5" whatever the device culture.
        /// </summary>
        public static Task SaveKeyValue(string key, int value) =>
            SaveKeyValue(key, value.ToString(CultureInfo.InvariantCulture));

        public static string GetKeyValue(string key)
        {
            using var db = Open();
            // Looks the row up by its Key primary key; a key that was never saved gives null.
            return db.Find<KeyValueOfflineData>(key)?.Value;
        }

        public static int GetKeyInt32Value(string key)
        {
            // A missing key (null) or text that is not an integer leaves value at 0, so 0 also
            // means "not stored".
            int.TryParse(GetKeyValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value);
            return value;
        }

        private static void Save(string key, string value)
        {
            using var db = Open();
            // InsertOrReplace on the Key primary key, so saving a key that already exists
            // overwrites its value.
            db.InsertOrReplace(new KeyValueOfflineData { Key = key, Value = value });
        }

        /// <summary>
        /// A null object is stored as the text "null", which GetJson turns back into default.
        /// </summary>
        private static void SaveJson(string key, object value) => Save(key, JsonConvert.SerializeObject(value));

        private static T GetJson<T>(string key)
        {
            var json = GetKeyValue(key);
            // A missing key gives default(T); the list getters then fall back to an empty list.
            return json == null ? default : JsonConvert.DeserializeObject<T>(json);
        }

        #endregion

        #region Expenses

        public static bool HasOfflineExpenseRequests()
        {
            using var db = Open();
            // Counts only expense and delete-expense requests; car requests live in
            // CarOfflineRequest and are not counted.
            return db.Table<ExpensesOfflineRequest>().Count() > 0;
        }

        /// <summary>
        /// Queues the request under the expense's GUID and returns the new row's id; the expense
        /// replaces its copy in the saved list, which the list shows while offline.
        /// </summary>
        public static int SaveExpenseRequest(string name, RequestBase request, Expense expense)
        {
            // Removing by ExpenseGuid before adding means that an expense edited twice while
            // offline appears once in the cache, as its latest version.
            var info = GetUserExpenses() ?? new EmployeeInfo();
            info.Expenses.RemoveAll(e => e.ExpenseGuid == expense.ExpenseGuid);
            info.Expenses.Add(expense);
            SaveUserExpenses(info);
            // The request is stored as JSON, and Identifier ties it to the expense so that
            // DeleteOfflineExpenseData can drop it later.
            return SaveRequest(new ExpensesOfflineRequest { Identifier = expense.ExpenseGuid, Name = name, Data = JsonConvert.SerializeObject(request) });
        }

        /// <summary>
        /// Queues the delete and takes the expense out of the saved list, as SaveExpenseRequest
        /// puts it in.
        /// </summary>
        public static int SaveDeleteExpenseRequest(string name, DeleteExpenseRequest request)
        {
            // The identifier is turned into text so it can be compared with ExpenseGuid and stored
            // in the Identifier column.
            var identifier = request.Identifier.ToString();
            var info = GetUserExpenses();
            // With no cache, info?.Expenses… is null, null > 0 is false, and nothing is written.
            // Otherwise the cache is rewritten only when at least one entry was removed.
            if (info?.Expenses.RemoveAll(e => e.ExpenseGuid == identifier) > 0) SaveUserExpenses(info);
            return SaveRequest(new ExpensesOfflineRequest { Identifier = identifier, Name = name, Data = JsonConvert.SerializeObject(request) });
        }

        public static int SaveCarRequest(string name, RequestBase request, ExpenseCar car)
        {
            // Car requests go to their own table, keyed by CarGuid; HasOfflineExpenseRequests and
            // GetExpenseRequests never see them.
            var row = new CarOfflineRequest { Identifier = car.CarGuid, Name = name, Data = JsonConvert.SerializeObject(request) };
            using var db = Open();
            db.Insert(row);
            return row.Id;
        }

        private static int SaveRequest(ExpensesOfflineRequest row)
        {
            using var db = Open();
            db.Insert(row);
            return row.Id;
        }

        public static List<ExpensesOfflineRequest> GetExpenseRequests()
        {
            using var db = Open();
            // Oldest first by Id, so replaying the list follows the order in which the requests
            // were queued.
            return db.Table<ExpensesOfflineRequest>().OrderBy(r => r.Id).ToList();
        }

        /// <summary>
        /// Removes every queued expense or car request with this identifier.
        /// </summary>
        public static void DeleteOfflineExpenseData(string identifier)
        {
            // One identifier clears matching rows in both queues, so it works for an expense GUID
            // or a car GUID; an identifier with no match deletes nothing.
            using var db = Open();
            db.Execute("DELETE FROM ExpensesOfflineRequest WHERE Identifier = ?", identifier);
            db.Execute("DELETE FROM CarOfflineRequest WHERE Identifier = ?", identifier);
        }

        public static void SaveCompanyInfo(CompanyInfo info) => SaveJson(nameof(CompanyInfo), info);
        public static CompanyInfo GetCompanyInfo() => GetJson<CompanyInfo>(nameof(CompanyInfo));

        /// <summary>
        /// The key is the element type's simple name; for example, SaveList&lt;Receipt&gt; writes
        /// the key "Receipt". GetList must be given that same name.
        /// </summary>
        public static void SaveList<T>(List<T> list) => SaveJson(typeof(T).Name, list);
        /// <summary>
        /// Takes the key as a string rather than from T; a missing key returns an empty list, never
        /// null.
        /// </summary>
        public static List<T> GetList<T>(string typeName) => GetJson<List<T>>(typeName) ?? new List<T>();

        public static void SaveUserExpenses(EmployeeInfo info) => SaveJson(nameof(EmployeeInfo), info);
        public static EmployeeInfo GetUserExpenses() => GetJson<EmployeeInfo>(nameof(EmployeeInfo));

        public static void SaveExpenseReceipts(List<Receipt> receipts)
        {
            // One key per expense: receipts with ExpenseId 7 are stored under "Receipt7". Expenses
            // that are not in this list keep their older cached receipts, and an empty list writes
            // nothing.
            foreach (var group in receipts.GroupBy(r => r.ExpenseId))
                SaveJson(nameof(Receipt) + group.Key, group.ToList());
        }

        /// <summary>
        /// Returns an empty list when nothing is cached for that expense id.
        /// </summary>
        public static List<Receipt> GetExpenseReceipts(int expenseId) =>
            GetJson<List<Receipt>>(nameof(Receipt) + expenseId) ?? new List<Receipt>();

        /// <summary>
        /// Stored under the fixed key "UserCars", separate from anything SaveList&lt;ExpenseCar&gt;
        /// would write under "ExpenseCar".
        /// </summary>
        public static void SaveUserCars(List<ExpenseCar> cars) => SaveJson("UserCars", cars);
        public static List<ExpenseCar> GetUserCars() => GetJson<List<ExpenseCar>>("UserCars") ?? new List<ExpenseCar>();

        #endregion
    }
}

/*
 * Exercises the offline store's SQLite queue directly against a throwaway database file for each
 * test. The constructor points App.DeviceSystem at a proxy that answers only GetDBPath, returning
 * that file, and then initializes the offline database. As a result, every static
 * OfflineDataController call in the test works on that file, and Dispose deletes it. Tests queue
 * WSAction rows with payload rows linked by Action id, then check ordering, per-action deletion,
 * resets, restored parameters, key values and the expense request queue.
 */
using System.Reflection;
using BraleTec;
using BraleTec.Control;
using BraleTec.Model;
using BraleTec.RestService;
using GartaRio.Model;
using GartaRio.Requests;
using Newtonsoft.Json;
using SQLite;
using Xunit;

namespace BraleTec.Tests;

public class OfflineDataControllerTests : IDisposable
{
    /// <summary>Answers GetDBPath with a temporary file; the store needs nothing else.</summary>
    public class TempDbDevice : DispatchProxy
    {
        /// <summary>
        /// Set right after the proxy is created, before any call reaches Invoke.
        /// </summary>
        public string Path;
        /// <summary>
        /// Every other IDeviceSystem member throws NotSupportedException naming the method, so a
        /// test that touches one fails at once.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) =>
            method.Name == nameof(IDeviceSystem.GetDBPath) ? Path : throw new NotSupportedException(method.Name);
    }

    /// <summary>
    /// The GUID in N format, 32 hex digits, makes the file name unique per test instance.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"offline-{Guid.NewGuid():N}.db");

    public OfflineDataControllerTests()
    {
        // DispatchProxy.Create returns the interface type, so the cast through object is needed to
        // reach the TempDbDevice and set its Path.
        var device = DispatchProxy.Create<IDeviceSystem, TempDbDevice>();
        ((TempDbDevice)(object)device).Path = _path;
        App.DeviceSystem = device;
        // Called only after the device is in place, since the device is what answers the database
        // path.
        OfflineDataController.InitializeOfflineDb();
    }

    public void Dispose() => File.Delete(_path);

    /// <summary>
    /// In sqlite-net the second argument is storeDateTimeAsTicks.
    /// </summary>
    private SQLiteConnection Db() => new(_path, true);

    // Inserts an action and its payload the way the controllers do, reading the id back via .Last().
    private int Queue<T>(SQLiteConnection db, WSAction action, Func<int, T> payload)
    {
        db.Insert(action);
        // The new id is read as the last queued action, which relies on QueryWsActions returning
        // rows in insertion order, as the first test checks.
        int id = db.QueryWsActions().Last().Id;
        // The payload receives the action id, so its row points at its own action.
        db.Insert(payload(id));
        return id;
    }

    [Fact]
    public void Queue_keeps_insertion_order_and_last_is_the_new_row()
    {
        using var db = Db();
        int a = Queue(db, new WSAction { isCome = true }, id => new ComeOfflineData { Action = id });
        int b = Queue(db, new WSAction { isGo = true }, id => new GoOfflineData { Action = id });
        int c = Queue(db, new WSAction { isCome = true }, id => new ComeOfflineData { Action = id });
        // Deleting b from the middle leaves a and c in order, and d, queued afterwards, still
        // comes last.
        OfflineDataController.DeleteGoWsActions(b);
        int d = Queue(db, new WSAction { isComeBDE = true }, id => new ComeBDEOfflineData { Action = id });

        Assert.Equal(new[] { a, c, d }, db.QueryWsActions().Select(x => x.Id));
        // The last come payload is that of c, not a, after b was deleted and before the BDE come
        // was queued.
        Assert.Equal(OfflineDataController.QueryComeOfflineData(db, c).Single().Id, OfflineDataController.QueryLastComeOfflineData(db));
        Assert.Equal(OfflineDataController.QueryComeBdeOfflineData(db, d).Single().Id, OfflineDataController.QueryLastComeBdeOfflineData(db));
    }

    [Fact]
    public void Delete_by_action_id_removes_exactly_that_actions_rows()
    {
        using var db = Db();
        int come = Queue(db, new WSAction { isCome = true }, id => new ComeOfflineData { Action = id });
        int go = Queue(db, new WSAction { isGo = true }, id => new GoOfflineData { Action = id });
        int comeBde = Queue(db, new WSAction { isComeBDE = true }, id => new ComeBDEOfflineData { Action = id });
        int goBde = Queue(db, new WSAction { isGoBDE = true }, id => new GoBDEOfflineData { Action = id });
        var remarks = new int[2];
        var remarkIds = new int[2];
        // Two remarks, each with two pictures linked by the remark payload id returned from
        // QueryLastRemarkOfflineData rather than by the action id.
        for (int i = 0; i < 2; i++)
        {
            remarks[i] = Queue(db, new WSAction { isRemark = true }, id => new RemarkOfflineData { Action = id });
            remarkIds[i] = OfflineDataController.QueryLastRemarkOfflineData(db);
            db.Insert(new SendEventInfoPictureOfflineData { RemarkID = remarkIds[i], _eventInfoPicture = $"/p/{i}a.jpg" });
            db.Insert(new SendEventInfoPictureOfflineData { RemarkID = remarkIds[i], _eventInfoPicture = $"/p/{i}b.jpg" });
        }

        // Id 0 matches no action, and the second delete of remarks[0] finds nothing. Neither call
        // throws, and the other remark keeps its row and both pictures.
        OfflineDataController.DeleteRemarkWsActions(0);
        OfflineDataController.DeleteRemarkWsActions(remarks[0]);
        OfflineDataController.DeleteRemarkWsActions(remarks[0]);

        Assert.Empty(OfflineDataController.QueryRemarkOfflineData(db, remarks[0]));
        Assert.Empty(OfflineDataController.QuerySendEventInfoPictureOfflineData(remarkIds[0]));
        Assert.Single(OfflineDataController.QueryRemarkOfflineData(db, remarks[1]));
        Assert.Equal(new[] { "/p/1a.jpg", "/p/1b.jpg" },
            OfflineDataController.QuerySendEventInfoPictureOfflineData(remarkIds[1]).Select(p => p._eventInfoPicture));
        // Only remarks[0] left the action list, and the remaining actions keep their order.
        Assert.Equal(new[] { come, go, comeBde, goBde, remarks[1] }, db.QueryWsActions().Select(x => x.Id));

        // Each Delete*WsActions call removes its action and that action's payload of its own kind,
        // which leaves only the second remark queued.
        OfflineDataController.DeleteComeWsActions(come);
        OfflineDataController.DeleteGoWsActions(go);
        OfflineDataController.DeleteComeBdeWsActions(comeBde);
        OfflineDataController.DeleteGoBdeWsActions(goBde);
        Assert.Equal(new[] { remarks[1] }, db.QueryWsActions().Select(x => x.Id));
        Assert.Empty(OfflineDataController.QueryComeOfflineData(db, come));
        Assert.Empty(OfflineDataController.QueryGoOfflineData(db, go));
        Assert.Empty(OfflineDataController.QueryComeBdeOfflineData(db, comeBde));
        Assert.Empty(OfflineDataController.QueryGoBdeOfflineData(db, goBde));
    }

    [Fact]
    public void Resets_empty_queue_and_caches_then_saved_parameters()
    {
        using (var db = Db())
            Queue(db, new WSAction { isCome = true }, id => new ComeOfflineData { Action = id });
        OfflineDataController.SaveKeyValue("CurrentMissionId", 7);
        OfflineDataController.SaveExpenseRequest("InsertExpense", new InsertExpenseRequest(), new Expense { ExpenseGuid = "g" });
        OfflineDataController.SaveCompanyInfo(new CompanyInfo { Name = "C" });
        SaveParams(pzeId: 1);

        // The reset clears the queue, the payloads, the key values, the expense requests and the
        // company info, but keeps the one saved user parameters row.
        OfflineDataController.ResetOfflineData();

        using (var db = Db())
        {
            Assert.Empty(db.QueryWsActions());
            Assert.Equal(0, db.Table<ComeOfflineData>().Count());
            Assert.Equal(1, db.Table<UserParamsOfflineData>().Count());
        }
        // A key that is missing after the reset reads as 0.
        Assert.Equal(0, OfflineDataController.GetKeyInt32Value("CurrentMissionId"));
        Assert.False(OfflineDataController.HasOfflineExpenseRequests());
        Assert.Null(OfflineDataController.GetCompanyInfo());

        // Once ResetUserParams has removed the saved row, a reload keeps the in-memory PZEID of 5
        // instead of the saved 1.
        OfflineDataController.ResetUserParams();
        Parameters.Instance.PZEID = 5;
        Parameters.Instance.ReloadParameters();
        Assert.Equal(5, Parameters.Instance.PZEID);
    }

    [Fact]
    public void Newest_saved_parameters_come_back_after_a_restart()
    {
        // Parameters.Instance is shared with other tests, so the URI and TestMode are restored in
        // finally.
        var p = Parameters.Instance;
        var uri = p.WebServiceUri;
        try
        {
            p.WebServiceUri = "http://old/";
            // Two saves: the second has PZEID 42, the new URI, TestMode and a role name, and the
            // reload must return these newest values.
            SaveParams(pzeId: 1);
            p.WebServiceUri = "http://127.0.0.1:5080/";
            p.TestMode = true;
            p.CurrentRoleName = "Field";
            SaveParams(pzeId: 42);

            // The in-memory values are cleared, so the assertions can pass only if the reload
            // reads them back from the database.
            p.WebServiceUri = uri; p.TestMode = false; p.PZEID = 0; p.BDEID = 0; p.Mode = 0; p.CurrentRoleId = 0;
            p.BDEActive = Parameters.ActiveState.Start; p.IsBDEIDOffline = false; p.CurrentRoleName = null;
            var raised = new List<Parameters.ActiveState>();
            Action<Parameters.ActiveState> handler = raised.Add;
            p.OnBDEActiveChanged += handler;
            // The handler is removed in finally, so a failing reload leaves no listener on the
            // shared instance.
            try { p.ReloadParameters(); } finally { p.OnBDEActiveChanged -= handler; }

            // 9, 3 and 11 come from the fixed arguments in SaveParams, and 42 comes from the
            // second save.
            Assert.Equal((42, 9, 3, 11, true, "Field"), (p.PZEID, p.BDEID, p.Mode, p.CurrentRoleId, p.IsBDEIDOffline, p.CurrentRoleName));
            Assert.Equal(("http://127.0.0.1:5080/", true), (p.WebServiceUri, p.TestMode));
            // The reload raised OnBDEActiveChanged exactly once, moving BDEActive from Start to
            // Ende.
            Assert.Equal(new[] { Parameters.ActiveState.Ende }, raised);
        }
        finally
        {
            p.WebServiceUri = uri;
            p.TestMode = false;
        }
    }

    /// <summary>
    /// The same fixed arguments are used for every save; only the PZE id varies.
    /// </summary>
    private static void SaveParams(int pzeId) =>
        OfflineDataController.SaveParamsOfflineData(true, 1, 3, true, true, 5, false, "", true, true, false, "W", "C",
            4, pzeId, 9, false, true, 0, 0, true, false, 11);

    [Fact]
    public void Key_values_round_trip()
    {
        // SetCurrentMission stores the id and the address under MissionController's keys. After
        // StopMission they read as 0 and "", whereas a key never written reads as null.
        MissionController.Instance.SetCurrentMission(12, "A-7");
        Assert.Equal(12, OfflineDataController.GetKeyInt32Value(MissionController.CurrentMissionIdKey));
        Assert.Equal("A-7", OfflineDataController.GetKeyValue(MissionController.CurrentMissionAddressKey));

        MissionController.Instance.StopMission();
        Assert.Equal(0, OfflineDataController.GetKeyInt32Value(MissionController.CurrentMissionIdKey));
        Assert.Equal("", OfflineDataController.GetKeyValue(MissionController.CurrentMissionAddressKey));
        Assert.Null(OfflineDataController.GetKeyValue("missing"));
    }

    [Fact]
    public void Expense_requests_stay_in_order_and_go_by_identifier()
    {
        // The first GUID is used by an insert and a later update of the same expense, so deleting
        // by it must remove both.
        var first = Guid.NewGuid();
        OfflineDataController.SaveExpenseRequest("InsertExpense", new InsertExpenseRequest { Identifier = first, Amount = 12.5m },
            new Expense { ExpenseGuid = first.ToString() });
        OfflineDataController.SaveExpenseRequest("UpdateExpense", new UpdateExpenseRequest { ExpenseId = 3 }, new Expense { ExpenseGuid = "other" });
        OfflineDataController.SaveExpenseRequest("UpdateExpense", new UpdateExpenseRequest { Identifier = first }, new Expense { ExpenseGuid = first.ToString() });
        var del = Guid.NewGuid();
        // Both saves return a positive id for the stored row.
        Assert.True(OfflineDataController.SaveDeleteExpenseRequest("DeleteExpense", new DeleteExpenseRequest { Identifier = del }) > 0);
        Assert.True(OfflineDataController.SaveCarRequest("InsertCar", new InsertCarRequest(), new ExpenseCar { CarGuid = "car" }) > 0);

        var queued = OfflineDataController.GetExpenseRequests();
        // The car request is not among the expense requests. The second row takes its identifier,
        // "other", from the Expense because its request sets none.
        Assert.Equal(new[] { first.ToString(), "other", first.ToString(), del.ToString() }, queued.Select(r => r.Identifier));
        Assert.Equal(new[] { "InsertExpense", "UpdateExpense", "UpdateExpense", "DeleteExpense" }, queued.Select(r => r.Name));
        // Data holds the request as JSON, so the amount and expense id come back when it is
        // deserialized.
        Assert.Equal(12.5m, JsonConvert.DeserializeObject<InsertExpenseRequest>(queued[0].Data).Amount);
        Assert.Equal(3, JsonConvert.DeserializeObject<UpdateExpenseRequest>(queued[1].Data).ExpenseId);

        // Deleting by identifier removes every row carrying it, and "car" empties the car request
        // table.
        OfflineDataController.DeleteOfflineExpenseData(first.ToString());
        OfflineDataController.DeleteOfflineExpenseData(del.ToString());
        OfflineDataController.DeleteOfflineExpenseData("car");
        Assert.Equal(new[] { "other" }, OfflineDataController.GetExpenseRequests().Select(r => r.Identifier));
        using (var db = Db()) Assert.Equal(0, db.Table<CarOfflineRequest>().Count());
        OfflineDataController.DeleteOfflineExpenseData("other");
        Assert.False(OfflineDataController.HasOfflineExpenseRequests());
    }
}

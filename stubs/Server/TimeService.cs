// Stand-in for the SOAP time service (contract ServiceReference1.IService): one public method per operation,
// named as the operation, taking the request message and the user its _login names.
using System.Net;
using System.Reflection;
using System.ServiceModel;
using ServiceReference1;

namespace Server;

/// <summary>SaveToLog is no message contract in the client; this pair describes its wrapped shape.</summary>
[MessageContract(WrapperName = "SaveToLog", WrapperNamespace = TimeService.Ns, IsWrapped = true)]
public class SaveToLogRequest
{
    [MessageBodyMember(Namespace = TimeService.Ns, Order = 0)] public Login _login;
    [MessageBodyMember(Namespace = TimeService.Ns, Order = 1)] public string _data;
}
[MessageContract(WrapperName = "SaveToLogResponse", WrapperNamespace = TimeService.Ns, IsWrapped = true)]
public class SaveToLogResponse { [MessageBodyMember(Namespace = TimeService.Ns, Order = 0)] public int SaveToLogResult; }

public class TimeService(Store store)
{
    public const string Ns = "http://tempuri.org/";
    public const int Ok = 0, Refused = 1, Reconfirm = 4, Logged = 21, Expired = 22, NewVersion = 99;
    const int Warn = 1, Err = 2, Note = 3;

    public object Call(MethodInfo op, object request)
    {
        var user = store.Auth((Login)request.GetType().GetField("_login").GetValue(request));
        return user == null && op.Name != nameof(Login)
            ? Reply(op.ReturnType, Expired, "Session expired", "Please log in again.", Err)
            : op.Invoke(this, [request, user]);
    }

    /// <summary>A reply (new, or the given one) with the result code and message set; accepted when the code is 0
    /// or the given reply was accepted already.</summary>
    static object Reply(Type t, int code, string caption, string message, int type, object r = null)
    {
        r ??= Activator.CreateInstance(t);
        foreach (var f in t.GetFields())
            f.SetValue(r, f.Name switch
            {
                _ when f.Name.EndsWith("Result") => code,
                "_oMessageCaption" => caption, "_oMessage" => message, "_oMessagetype" => type, "_oAccepted" => code == Ok || f.GetValue(r) is true,
                _ => f.GetValue(r)
            });
        return r;
    }
    static T Reply<T>(int code, string caption = null, string message = null, int type = 0) => (T)Reply(typeof(T), code, caption, message, type);

    public CheckVersionResponse CheckVersion(CheckVersionRequest r, User u) =>
        Version.TryParse(r._version, out var v) && v >= Version.Parse(store.Company.MinAppVersion)
            ? new CheckVersionResponse { _oUserID = u.Id, _oCompanyID = store.Company.Id }
            : Reply<CheckVersionResponse>(NewVersion, "New version", $"Please install version {store.Company.MinAppVersion} or later.", Warn);

    public LoginResponse Login(LoginRequest r, User u)
    {
        if (!store.IsCompany(r._login?.AppCode, r._login?.CompanyNumber))
            return Reply<LoginResponse>(Refused, "Login", "Unknown app code or company number.", Err);
        if (u == null) return Reply<LoginResponse>(Refused, "Login", "Wrong initials or password.", Err);
        var roles = store.Roles.Where(x => u.RoleIds.Contains(x.ID)).ToArray();
        var role = roles.FirstOrDefault(x => x.ID == r._oRoleID) ?? roles[0];
        var s = u.Settings;
        if (!string.IsNullOrEmpty(r._language)) s.Language = r._language;
        s.AllowScanner = role.UseQrCode;
        s.ErlaubenDropdowns = role.UseMissionSelection;
        s.Evaluations = store.Evaluations.Select(e => new Evaluation { ID = e.ID, Name = e.Name, ViewName = e.ViewName, Since = DateTime.Today.AddDays(e.SinceDays) }).ToArray();
        var pze = store.Open(u, "PZE");
        var bde = store.Open(u, "BDE");
        return new LoginResponse
        {
            _oAccepted = true, _oRoleID = role.ID, _oRoles = roles, _oCompanyName = store.Company.Name, _oUserSettings = s,
            _commissions = store.Commissions, _works = store.Works, _oAbsenceReasons = store.AbsenceReasons,
            _oClientNumber = u.ClientNumber, _oNextMission = Html(store.NextMission(u), "Next mission"),
            _oAtWork = pze != null, _oOpenCustomerInfo = pze == null ? null : Customer(pze), _oPZEID = pze?.Id ?? 0,
            _oOpenBDEInfo = bde == null ? null : new BDEInfo { WorkCode = bde.WorkCode, CommissionNumber = bde.Commission }, _oBDEID = bde?.Id ?? 0
        };
    }

    /// <summary>A come without a client code (the app clears it at each go) is at the user's own client.</summary>
    public ComeResponse Come(ComeRequest r, User u)
    {
        OwnClient(r._activity, u);
        return store.Client(r._activity.Clientnumber) == null
            ? Reply<ComeResponse>(Refused, "Come", $"Unknown client code '{r._activity.Clientnumber}'.", Err)
            : Begin(u, "PZE", r._activity, r._rolleID, b => new ComeResponse { _oAccepted = true, _oPZEID = b.Id, _oCustomerInfo = Customer(b) });
    }

    static ActivityV2 OwnClient(ActivityV2 a, User u)
    {
        if (string.IsNullOrEmpty(a.Clientnumber)) a.Clientnumber = u.ClientNumber;
        return a;
    }

    /// <summary>A go recorded alone follows the come's rule for its client.</summary>
    public GoResponse Go(GoRequest r, User u) => End(u, "PZE", OwnClient(r._activity, u), r._eventInfoRemark, (b, id) =>
    {
        b.Tracking = r._tracking;
        return new GoResponse { _oAccepted = store.GoAccepted, _oEventInfoID = id, _oNextMission = Html(store.NextMission(u), "Next mission") };
    });

    public ComeBDEResponse ComeBDE(ComeBDERequest r, User u) =>
        Begin(u, "BDE", r._activity, 0, b => new ComeBDEResponse { _oAccepted = true, _oBDEID = b.Id });

    public GoBDEResponse GoBDE(GoBDERequest r, User u) =>
        End(u, "BDE", r._activity, r._eventInfoRemark, (b, id) => new GoBDEResponse { _oAccepted = true, _oEventInfoID = id });

    public ReconfimationResponse Reconfimation(ReconfimationRequest r, User u) => store.Pending.Remove(u.Id, out var held)
        ? Reply<ReconfimationResponse>(Logged, "Confirmation", held(r._text), Note)
        : Reply<ReconfimationResponse>(Refused, "Confirmation", "There is nothing to confirm.", Err);

    /// <summary>Opens a record; while one of the kind is open, closes it, opens the new one and accepts it with
    /// code 4, asking for a reason that Reconfimation stores on the new record.</summary>
    T Begin<T>(User u, string kind, ActivityV2 a, int roleId, Func<Booking, T> done)
    {
        a.ActivityDateTime ??= DateTime.Now;
        var open = store.Open(u, kind);
        if (open == null) return done(Start(u, kind, a, roleId));
        Stop(open, a, null);
        var b = Start(u, kind, a, roleId);
        return Ask(u, b, done(b), "Still open", $"Your {Noun(kind)} was open since {open.Come:HH:mm}: it is closed and a new one started. Give a reason.");
    }

    /// <summary>Closes the open record; with none open, records the end alone and accepts it with code 4,
    /// asking for a reason that Reconfimation stores on it.</summary>
    T End<T>(User u, string kind, ActivityV2 a, string remark, Func<Booking, int, T> done)
    {
        a.ActivityDateTime ??= DateTime.Now;
        var open = store.Open(u, kind);
        if (open != null) return done(open, Stop(open, a, remark));
        var b = new Booking { Id = store.NextId(), Kind = kind, UserId = u.Id, Client = a.Clientnumber, WorkCode = a.WorkCode, Commission = a.CommissionNumber };
        store.Bookings.Add(b);
        return Ask(u, b, done(b, Stop(b, a, remark)), "Nothing open", $"No {Noun(kind)} was open: the end at {a.ActivityDateTime:HH:mm} is recorded alone. Give a reason.");
    }

    T Ask<T>(User u, Booking b, T reply, string caption, string message)
    {
        store.Pending[u.Id] = text => { b.Confirmation = text; return $"Reason stored: {text}"; };
        return (T)Reply(typeof(T), Reconfirm, caption, message, Warn, reply);
    }

    static string Noun(string kind) => kind == "PZE" ? "attendance" : "job";

    Booking Start(User u, string kind, ActivityV2 a, int roleId)
    {
        var b = new Booking
        {
            Id = store.NextId(), Kind = kind, UserId = u.Id, RoleId = roleId, Client = a.Clientnumber, MissionId = a.MissionID > 0 ? a.MissionID : null,
            WorkCode = a.WorkCode, Commission = a.CommissionNumber, Come = a.ActivityDateTime, ComeOffset = a.ActivityTimeZoneOffsetMinutes, Lat = a.GPSLatitude, Lon = a.GPSLongitude
        };
        store.Bookings.Add(b);
        return b;
    }

    int Stop(Booking b, ActivityV2 a, string remark)
    {
        b.Go = a.ActivityDateTime;
        b.GoLat = a.GPSLatitude;
        b.GoLon = a.GPSLongitude;
        (b.GoWorkCode, b.GoCommission) = (a.WorkCode, a.CommissionNumber);
        return AddEventInfo(b, remark);
    }

    int AddEventInfo(Booking b, string text)
    {
        var e = new EventInfo { Id = store.NextId(), BookingId = b.Id, Text = text };
        store.EventInfos.Add(e);
        return e.Id;
    }

    /// <summary>The client of a come; the go time is the mission's planned end, else come plus the client's planned hours.</summary>
    CustomerInfo Customer(Booking b)
    {
        var c = store.Client(b.Client);
        var m = store.Missions.FirstOrDefault(x => x.ID == b.MissionId);
        DateTime? go = m != null ? m.Start.AddHours(m.Hours) : c.Hours > 0 ? b.Come.Value.AddHours(c.Hours) : null;
        return new CustomerInfo
        {
            GenAdress = $"{c.Name}, {c.Address}", GPSLatitude = c.Latitude, GPSLongitude = c.Longitude, GPSPositionTolerance = c.Tolerance,
            GoTime = go, MinutesUntilAlarm = go == null ? 0 : Math.Max(0, (int)(go.Value - DateTime.Now).TotalMinutes)
        };
    }

    public RemarkResponse Remark(RemarkRequest r, User u)
    {
        var b = store.Bookings.FirstOrDefault(x => x.UserId == u.Id && x.Id == (r._BDEID > 0 ? r._BDEID : r._PZEID));
        if (b == null) return Reply<RemarkResponse>(Refused, "Remark", "There is no such record.", Err);
        b.Remark = r._Remark;
        return new RemarkResponse { _oEventInfoID = AddEventInfo(b, r._Remark) };
    }

    public SendEventInfoPictureResponse SendEventInfoPicture(SendEventInfoPictureRequest r, User u)
    {
        var e = store.EventInfos.FirstOrDefault(x => x.Id == r._EventInfoID && store.Bookings.Any(b => b.Id == x.BookingId && b.UserId == u.Id));
        if (e == null) return Reply<SendEventInfoPictureResponse>(Refused, "Picture", $"Unknown event info {r._EventInfoID}.", Err);
        e.Pictures.Add(r._eventInfoPicture);
        return Reply<SendEventInfoPictureResponse>(Ok);
    }

    public getAdressGPSPositionToleranceResponse getAdressGPSPositionTolerance(getAdressGPSPositionToleranceRequest r, User u) =>
        store.Client(r._ClientNumber) is { } c
            ? new getAdressGPSPositionToleranceResponse { GPSPositionTolerance = c.Tolerance }
            : Reply<getAdressGPSPositionToleranceResponse>(Refused, "Client", $"Unknown client code '{r._ClientNumber}'.", Err);

    MissionInfo Mission(PlannedMission m) => new() { ID = m.ID, AdresseNummer = m.Client, Menge = m.Menge, Start = m.Start, Status = store.Status(m) };

    string Html(PlannedMission m, string title)
    {
        if (m == null) return "";
        var c = store.Client(m.Client);
        return $"<h3>{title}</h3><p><b>{WebUtility.HtmlEncode(c.Name)}</b> ({m.Client})<br/>{WebUtility.HtmlEncode(c.Address)}<br/>" +
               $"{m.Start:dd.MM.yyyy HH:mm} - {m.Start.AddHours(m.Hours):HH:mm}, quantity {m.Menge}<br/>" +
               $"<a href=\"https://www.google.com/maps/search/?api=1&amp;query={Uri.EscapeDataString(c.Address)}\">Map</a></p>";
    }

    public getMissionsResponse getMissions(getMissionsRequest r, User u) =>
        new() { _outNextMissionId = store.NextMission(u)?.ID ?? 0, _outMissions = store.MissionsOf(u).Select(Mission).ToArray() };

    public getNextMissionHtmlByIdResponse getNextMissionHtmlById(getNextMissionHtmlByIdRequest r, User u) =>
        store.MissionsOf(u).FirstOrDefault(m => m.ID == r.id) is { } m ? new() { html = Html(m, "Next mission") } : Reply<getNextMissionHtmlByIdResponse>(Refused);

    public getCurrentMissionHtmlByIdResponse getCurrentMissionHtmlById(getCurrentMissionHtmlByIdRequest r, User u) =>
        store.MissionsOf(u).FirstOrDefault(m => m.ID == r.id) is { } m ? new() { html = Html(m, "Current mission") } : Reply<getCurrentMissionHtmlByIdResponse>(Refused);

    /// <summary>The mission of the open come, else the next planned one.</summary>
    public getCurrentUserMissionResponse getCurrentUserMission(getCurrentUserMissionRequest r, User u) =>
        (store.MissionsOf(u).FirstOrDefault(m => m.ID == store.Open(u, "PZE")?.MissionId) ?? store.NextMission(u)) is { } m
            ? new() { _outMission = Mission(m) } : Reply<getCurrentUserMissionResponse>(Refused);

    public getQrCodeNextMissionHtmlByEmployeeResponse getQrCodeNextMissionHtmlByEmployee(getQrCodeNextMissionHtmlByEmployeeRequest r, User u) =>
        new() { html = Html(store.NextMission(u), "Next mission") };

    public getAbsencesResponse getAbsences(getAbsencesRequest r, User u) => new()
    {
        _oAbsences = Store.Of(store.Absences, u.Id).Where(a => a.DateFrom.Date <= r._dateTo.Date && a.DateTo.Date >= r._dateFrom.Date).ToArray()
    };

    /// <summary>Creates (no ID), changes (known ID) or deletes an absence of the user.</summary>
    public setAbsenceResponse setAbsence(setAbsenceRequest r, User u)
    {
        var list = Store.Of(store.Absences, u.Id);
        var a = r._Absence;
        var old = list.FirstOrDefault(x => a.ID > 0 && x.ID == a.ID);
        if ((r._delete || a.ID > 0) && old == null) return Reply<setAbsenceResponse>(Refused, "Absence", "There is no such absence.", Err);
        if (r._delete) return Reply<setAbsenceResponse>(list.Remove(old) ? Ok : Refused);
        var reason = store.AbsenceReasons.FirstOrDefault(x => x.ID == a.ReasonID);
        if (reason == null) return Reply<setAbsenceResponse>(Refused, "Absence", "Unknown absence reason.", Err);
        list.Remove(old);
        if (!(a.ID > 0)) a.ID = store.NextId();
        a.ReasonText = reason.Text;
        a.StateID = 1;
        a.StateText = "Requested";
        a.Editable = true;
        a.Days = ((a.DateTo.Date - a.DateFrom.Date).Days + 1).ToString();
        list.Add(a);
        return Reply<setAbsenceResponse>(Ok);
    }

    /// <summary>The user's attendance since the evaluation's start, as visits or hours per day; the balance is the
    /// seeded one plus the hours worked less the daily target per day worked.</summary>
    public getEvaluationResponse getEvaluation(getEvaluationRequest r, User u)
    {
        var ev = store.Evaluations.FirstOrDefault(e => e.ID == r._evaluationID);
        if (ev == null) return Reply<getEvaluationResponse>(Refused, "Evaluation", "Unknown evaluation.", Err);
        var since = DateTime.Today.AddDays(ev.SinceDays);
        var visits = store.Bookings.Where(b => b.UserId == u.Id && b.Kind == "PZE" && (b.Come ?? b.Go) >= since).ToList();
        static DateTime Day(Booking b) => (b.Come ?? b.Go).Value.Date;
        static double Hours(Booking b) => b.Come != null && b.Go != null ? (b.Go.Value - b.Come.Value).TotalHours : 0;
        var table = ev.ViewName == "hours"
            ? "<tr><th>Date</th><th>Hours</th></tr>" + string.Concat(visits.GroupBy(Day).Select(g => $"<tr><td>{g.Key:dd.MM.yyyy}</td><td>{g.Sum(Hours):0.00}</td></tr>"))
            : "<tr><th>Date</th><th>Client</th><th>Come</th><th>Go</th><th>Hours</th></tr>" + string.Concat(visits.Select(b =>
                $"<tr><td>{Day(b):dd.MM.yyyy}</td><td>{WebUtility.HtmlEncode(store.Client(b.Client)?.Name ?? b.Client)}</td><td>{b.Come:HH:mm}</td><td>{b.Go:HH:mm}</td><td>{Hours(b):0.00}</td></tr>"));
        var saldo = u.Balance + visits.Sum(Hours) - u.DailyHours * visits.Select(Day).Distinct().Count();
        return new getEvaluationResponse
        {
            _oName = u.FirstName, _oSurName = u.LastName, _oSaldo = $"{saldo:+0.00;-0.00;0.00} h",
            _oVisitsSource = $"<html><body><h3>{WebUtility.HtmlEncode(ev.Name)}</h3><table>{table}</table></body></html>"
        };
    }

    public SaveToLogResponse SaveToLog(SaveToLogRequest r, User u)
    {
        Store.Of(store.Logs, u.Id).Add(r._data);
        Console.WriteLine($"[log {u.Initials}] {r._data}");
        return new SaveToLogResponse();
    }
}

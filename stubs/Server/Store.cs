// Stand-in for the backend's database: everything lives in memory, seeded at start from seed.json.
using System.Security.Cryptography;
using System.Text;
using GartaRio.Model;
using Newtonsoft.Json;
using ServiceReference1;

namespace Server;

public class Company { public int Id; public string AppCode, Number, Name, MinAppVersion; public bool UseExpenses; }
public class User
{
    public int Id, DefaultCurrency; public string Initials, Password, FirstName, LastName, Number, ClientNumber;
    public int[] RoleIds; public double DailyHours, Balance; public bool CanAddExpenses; public UserSettings Settings;
}
public class Place { public string Number, Name, Address; public float Latitude, Longitude; public int Tolerance; public double Hours; }
public class PlannedMission
{
    public int ID, UserId, Day; public string Client; public double Hour, Hours; public float Menge;
    public DateTime Start => DateTime.Today.AddDays(Day).AddHours(Hour);
}
public class EvaluationDef { public int ID, SinceDays; public string Name, ViewName; }
/// <summary>A come/go (Kind "PZE") or job (Kind "BDE") record.</summary>
public class Booking
{
    public int Id, UserId, RoleId; public int? MissionId; public string Kind, Client, WorkCode, Commission, GoWorkCode, GoCommission, Remark, Confirmation;
    public DateTime? Come, Go; public float Lat, Lon, GoLat, GoLon; public bool Tracking; public double? ComeOffset;
}
public class EventInfo { public int Id, BookingId; public string Text; public List<byte[]> Pictures = new(); }

public class Store
{
    public Company Company; public List<User> Users; public List<RoleV2> Roles; public List<Place> Clients;
    public Work[] Works; public ServiceReference1.Commission[] Commissions; public AbsenceReason[] AbsenceReasons;
    public List<EvaluationDef> Evaluations; public List<PlannedMission> Missions; public ExpensesHelperLists ExpenseLists;

    public List<Booking> Bookings = new();
    public List<EventInfo> EventInfos = new();
    public Dictionary<int, List<Absence>> Absences = new();
    public Dictionary<int, List<Expense>> Expenses = new();
    public Dictionary<int, List<string>> Logs = new();
    /// <summary>Per user: the action held back with code 4, run with the user's answer by Reconfimation.</summary>
    public Dictionary<int, Func<string, string>> Pending = new();
    /// <summary>The largest request the service takes, as a WCF binding's maxReceivedMessageSize; larger ones get 413.</summary>
    public long MaxReceivedMessageSize = long.MaxValue;
    /// <summary>Whether a go's success reply also sets _oAccepted, which a server may leave unset when the code is 0.</summary>
    public bool GoAccepted = true;
    int _lastId = 1000;

    public static Store Load(string path) => JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));

    /// <summary>The app's IEncryptor: SHA-256 of password + app code + company number + initials (UTF-8), lower-case hex.</summary>
    public static string PasswordHash(string password, string appCode, string companyNumber, string initials) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password + appCode + companyNumber + initials)));

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public int NextId() => ++_lastId;
    public bool IsCompany(string appCode, string number) => Same(appCode, Company.AppCode) && Same(number, Company.Number);
    public User FindUser(string initials, string hash) => Users.FirstOrDefault(u => Same(u.Initials, initials) &&
        Same(hash, PasswordHash(u.Password, Company.AppCode.ToLowerInvariant(), Company.Number.ToLowerInvariant(), u.Initials.ToLowerInvariant())));
    public User Auth(Login l) => l != null && IsCompany(l.AppCode, l.CompanyNumber) ? FindUser(l.Initials, l.PasswordHash) : null;
    public static List<T> Of<T>(Dictionary<int, List<T>> d, int userId) => d.TryGetValue(userId, out var l) ? l : d[userId] = new();
    public Booking Open(User u, string kind) => Bookings.LastOrDefault(b => b.UserId == u.Id && b.Kind == kind && b.Come != null && b.Go == null);
    public Place Client(string number) => Clients.FirstOrDefault(c => Same(c.Number, number));
    public IEnumerable<PlannedMission> MissionsOf(User u) => Missions.Where(m => m.UserId == u.Id).OrderBy(m => m.Start);
    /// <summary>0 planned, 1 started, 2 done, from the bookings made for the mission.</summary>
    public int Status(PlannedMission m) => Bookings.Where(b => b.MissionId == m.ID).Select(b => b.Go == null ? 1 : 2).DefaultIfEmpty(0).Max();
    public PlannedMission NextMission(User u) => MissionsOf(u).FirstOrDefault(m => m.Start.Date >= DateTime.Today && Status(m) == 0);
}

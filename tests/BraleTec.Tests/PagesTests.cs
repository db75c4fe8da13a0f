/*
 * Tests app classes without the phone screen: pending jobs saved to the device and cleaned up,
 * temporary picture files, the evaluation menu, QR scanning, mission ordering from a SOAP reply,
 * and the absence list refresh. The static constructor installs, once, a MainThread implementation
 * that runs actions inline and a test connectivity. Each instance sets fresh App settings,
 * notifier and connectivity checker. The page tests give pages minimal handlers and a MauiContext,
 * so navigation completes without a platform.
 */
extern alias StandIn;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using BraleTec.Control;
using BraleTec.Services;
using BraleTec.View;
using BraleTec.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using ServiceReference1;
using StandIn::Server;
using Xunit;

namespace BraleTec.Tests;

/// <summary>The rules the time-tracking pages' classes add.</summary>
public class PagesTests
{
    /// <summary>
    /// The singleton is shared between tests, so each test clears Items before filling it.
    /// </summary>
    readonly PendingJobs _pending = PendingJobs.Instance;

    static PagesTests()
    {
        // The two delegates report the caller as being on the main thread and run each dispatched
        // action immediately.
        Install(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => true), (Action<Action>)(a => a()));
        Install(typeof(Connectivity), "SetCurrent", new TestConnectivity());
    }

    /// <summary>
    /// Finds the static method whether public or not; if the name is not found, GetMethod returns
    /// null and the call throws NullReferenceException.
    /// </summary>
    static void Install(Type t, string name, params object[] args) =>
        t.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);

    public PagesTests()
    {
        App.UserSettings = new TestSettings();
        App.Notifier = new TestNotifier();
        App.ConnectivityChecker = new ConnectivityChecker();
    }

    [Fact]
    public void PendingJobsSurviveAReloadUntilSent()
    {
        _pending.Items.Clear();
        // The second job leaves Role unset, and it reads back as PZE after the reload.
        _pending.Items.Add(new PendingJob { Filename = "a.jpeg", eventInfoID = 5, Role = PendingJob.RoleState.BDE, State = PendingJob.JobState.Error });
        _pending.Items.Add(new PendingJob { Filename = "b.jpeg", eventInfoID = 5, State = PendingJob.JobState.SentOK });
        _pending.SavePendingJobsToDevice();
        _pending.Items.Clear();

        _pending.LoadPendingJobsFromDevice();
        Assert.Equal(new[] { ("a.jpeg", PendingJob.JobState.Error, PendingJob.RoleState.BDE), ("b.jpeg", PendingJob.JobState.SentOK, PendingJob.RoleState.PZE) },
            _pending.Items.Select(j => (j.Filename, j.State, j.Role)));

        // Only the SentOK job is cleared, so after another save and load just a.jpeg remains.
        new PendingJobsController().ClearSuccesfullPendingJobs();
        _pending.SavePendingJobsToDevice();
        _pending.LoadPendingJobsFromDevice();
        Assert.Equal("a.jpeg", Assert.Single(_pending.Items).Filename);
    }

    [Fact]
    public void AdditionPicturesAreDeletedUnlessAnUnsentJobNeedsThem()
    {
        // Real temporary files are used, so the deletion can be observed on disk.
        string needed = Path.GetTempFileName(), done = Path.GetTempFileName(), bde = Path.GetTempFileName();
        _pending.Items.Clear();
        _pending.Items.Add(new PendingJob { Filename = needed, State = PendingJob.JobState.Error });
        _pending.Items.Add(new PendingJob { Filename = done, State = PendingJob.JobState.SentOK });
        MissionObject.Instance.PZEPictureList = new List<string> { needed, done };
        MissionObject.Instance.BDEPictureList = new List<string> { bde };

        // Only the PZE file that no unsent job names is deleted; with false, the BDE list's file
        // stays.
        _pending.DeleteTemporaryAdditionsFiles(false);

        Assert.Equal((true, false, true), (File.Exists(needed), File.Exists(done), File.Exists(bde)));
    }

    /// <summary>
    /// Answers the navigation request command by reporting the requested stack as finished at once,
    /// which lets a page push complete.
    /// </summary>
    class ViewHandler() : ElementHandler<IView, object>(new PropertyMapper<IView, ViewHandler>(), new CommandMapper<IView, ViewHandler>
    {
        [nameof(IStackNavigation.RequestNavigation)] = (h, v, a) => ((IStackNavigation)v).NavigationFinished(((NavigationRequest)a).NavigationStack)
    }), IViewHandler
    {
        protected override object CreatePlatformElement() => new();
        public new IView VirtualView => (IView)base.VirtualView;
        public bool HasContainer { get; set; }
        public object ContainerView => null;
        public Size GetDesiredSize(double w, double h) => Size.Zero;
        public void PlatformArrange(Rect r) { }
    }

    /// <summary>
    /// Gives the window a handler that can carry the MauiContext.
    /// </summary>
    class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }

    [Fact]
    public async Task EvaluationMenuOpensTheChosenEvaluation()
    {
        string[] offered = null;
        // DisplayActionSheet is answered by this keyed service, which records the offered buttons
        // and picks the second one, "Visits".
        var context = new MauiContext(new ServiceCollection().AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>(
            "Microsoft.Maui.Controls.DisplayActionSheet", (_, _) => (_, args) => Task.FromResult((offered = args.Buttons.ToArray())[1])).BuildServiceProvider());
        var page = new StartBDECommon(null, null);
        var navigation = new NavigationPage(page);
        var window = new Window(navigation) { Handler = new WindowHandler() };
        window.Handler.SetMauiContext(context);
        foreach (IView view in new IView[] { navigation, page })
        {
            view.Handler = new ViewHandler();
            view.Handler.SetMauiContext(context);
        }
        // Choosing "Visits" must open the analyses page for ID 8, which the test reads from the
        // private field by reflection.
        Parameters.Instance.EvaluationList = new List<Evaluation> { new() { ID = 3, Name = "Hours" }, new() { ID = 8, Name = "Visits" } };

        await page.ShowEvaluationMenu();

        Assert.Equal(new[] { "Hours", "Visits" }, offered);
        var opened = Assert.IsType<AnalysesPage>(navigation.CurrentPage);
        Assert.Equal(8, typeof(AnalysesPage).GetField("_evaluationId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(opened));
    }

    [Fact]
    public async Task QrScanHandsBackTheCodeThePageReads()
    {
        var context = new MauiContext(new ServiceCollection().BuildServiceProvider());
        var page = new ContentPage();
        var navigation = new NavigationPage(page);
        var window = new Window(navigation) { Handler = new WindowHandler() };
        window.Handler.SetMauiContext(context);
        navigation.Handler = new ViewHandler();
        navigation.Handler.SetMauiContext(context);

        // Writes a QR image encoding K3000 into a new temporary folder.
        var picture = AttendanceJobTests.QrPicture("K3000", Directory.CreateTempSubdirectory("qr").FullName);

        // The scan is started but not yet awaited, so the reader is open when the picture is shown
        // to it.
        var scan = new QRCodeController(null).ScanQrCode(page);
        ZXing.Net.Maui.Controls.CameraBarcodeReaderView.ShowPicture(picture);

        Assert.Equal("K3000", await scan);
        Directory.Delete(Path.GetDirectoryName(picture), true);
    }

    [Fact]
    public async Task MissionsAreOrderedByStart()
    {
        // Port 0 lets the OS pick a free port; the probe is stopped so HttpListener can bind that
        // port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        // The mission IDs equal their day offsets, 9, 2 and 5, so ordering by start gives 2, 5, 9.
        var reply = new getMissionsResponse(0, 0, new[] { 9, 2, 5 }.Select(day => new MissionInfo { ID = day, Start = DateTime.Today.AddDays(day) }).ToArray());
        var answer = Task.Run(async () =>
        {
            var call = await listener.GetContextAsync();
            // The reply is serialized as SOAP 1.1 with no Action header.
            var message = TypedMessageConverter.Create(typeof(getMissionsResponse), "reply").ToMessage(reply, MessageVersion.Soap11);
            message.Headers.Action = null;
            call.Response.ContentType = "text/xml; charset=utf-8";
            using (var writer = XmlDictionaryWriter.CreateTextWriter(call.Response.OutputStream)) message.WriteMessage(writer);
            call.Response.Close();
        });

        // The client sends getMissions to the listener, and the answer task serves that single
        // request.
        await MissionsService.InitMissionController(new ServiceClient(new BasicHttpBinding(), new EndpointAddress($"http://127.0.0.1:{port}/Service.svc")), MissionController.Instance);
        await answer;
        listener.Stop();

        Assert.Equal(new[] { 2, 5, 9 }, MissionController.Instance.UserMissions.Select(m => m.ID));
    }

    [Fact]
    public async Task AbsencesListReloadsWhenAnAbsenceIsSaved()
    {
        var server = await StandInServer.Start("http://127.0.0.1:0");
        try
        {
            Parameters.Instance.WebServiceUri = server.Url + "/";
            // The hash is computed from the password, app code, company number and initials,
            // matching the server's stored user.
            SessionObject.Instance.WSLogin = new Login { AppCode = "demo", CompanyNumber = "100", Initials = "ab", PasswordHash = Store.PasswordHash("secret1", "demo", "100", "ab") };
            var view = new AbsencesView();
            var model = new AbsencesViewModel(new AbsencesController(), SessionObject.Instance.WSLogin);
            view.Init(model);
            await view.Reload();
            var before = model.Absences.Count;
            var reason = server.Store.AbsenceReasons[0];

            // The save goes through a separate controller and the view is not told directly; the
            // loop waits up to 50 × 100 ms = 5 s for the list to grow.
            await new AbsencesEditController().SaveAbsence(new Absence { DateFrom = DateTime.Today, DateTo = DateTime.Today.AddHours(23), ReasonID = reason.ID, AllDay = true });
            for (int i = 0; i < 50 && model.Absences.Count == before; i++) await Task.Delay(100);

            Assert.Equal(before + 1, model.Absences.Count);
            // A one-day absence shows "(1)" after its reason text.
            Assert.Contains(view.GetVisualTreeDescendants().OfType<Label>(), l => l.Text == reason.Text + " (1)");
        }
        finally
        {
            // The server is stopped even when an assertion fails.
            await server.App.StopAsync();
        }
    }
}

extern alias StandIn;
using System.Text.RegularExpressions;
using StandIn::Server;
using StandInPhone;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Jobs by use: the stand-in phone on a fresh storage folder, the stand-in server in-process. A command returns
/// once the app's UI thread is quiet, but the app may still be at work in the background: what a test reads or
/// answers after such a command it waits for (Sees, No, answer), a bounded while.</summary>
public abstract class PhoneJobTest : IAsyncLifetime
{
    protected StandInServer _server;
    protected Phone _phone;
    protected readonly string _folder = Directory.CreateTempSubdirectory("phone").FullName;

    public virtual async Task InitializeAsync() => _server = await StandInServer.Start("http://127.0.0.1:0");

    public async Task DisposeAsync()
    {
        _phone?.Stop();
        await _server.App.StopAsync();
        Directory.Delete(_folder, true);
    }

    protected User User(string initials) => _server.Store.Users.Single(u => u.Initials == initials);

    /// <summary>Starts the app, ending the one before as a restart does; without the server its address stays the app's own.</summary>
    protected string Start(bool withServer = true)
    {
        _phone?.Stop();
        return (_phone = Phone.Start(_folder, withServer ? _server.Url + "/" : null)).Screen;
    }

    /// <summary>Starts the app unless it runs, fills in the login fields unless the app logged in itself (the password
    /// is the user's own unless given), and waits until the screen shows the text.</summary>
    protected string LogIn(string initials = "ab", string password = null, string sees = "image start.png")
    {
        if (_phone == null) Start();
        var entries = Regex.Matches(_phone.Screen, @"(\d+)\. entry ").Select(m => m.Groups[1].Value).ToList();
        foreach (var (entry, text) in entries.Zip(new[] { "demo", "100", initials, password ?? User(initials).Password })) Run($"type {entry} {text}");
        if (entries.Count > 0) Run("menu 1");
        return Sees(sees);
    }

    /// <summary>Runs the commands; "{text}" or "{text+n}" stands for No(text) (plus n); an answer or a pick waits for its choice to show.</summary>
    protected string Run(params string[] commands)
    {
        foreach (var c in commands)
        {
            var command = Regex.Replace(c, @"\{(.+?)(?:\+(\d))?\}", m => (No(m.Groups[1].Value) + (m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0)).ToString());
            if (command.StartsWith("answer ")) Until(s => s.Contains($"[{command[7..]}]") || s.Contains("-- prompt:"));
            if (command.StartsWith("pick ")) Until(s => s.Contains(command.Split(' ', 3)[2]));
            _phone.Run(command);
        }
        return _phone.Screen;
    }

    /// <summary>Shows the screen again until it passes the check, at most 100 times.</summary>
    protected string Until(Func<string, bool> check)
    {
        for (var i = 0; i < 100 && !check(_phone.Screen); i++) _phone.Run("show");
        return _phone.Screen;
    }

    /// <summary>Asserts that the screen comes to show (or no longer show) the text, and returns that screen.</summary>
    protected string Sees(string text, bool shown = true)
    {
        var screen = Until(s => s.Contains(text) == shown);
        Assert.True(screen.Contains(text) == shown, $"{(shown ? "Missing" : "Still shown")}: {text}\n{screen}");
        return screen;
    }

    /// <summary>The number of the first (or nth) element whose line holds the text, once the screen shows it.</summary>
    protected int No(string text, int nth = 0)
    {
        var line = @"(\d+)\. [^\n]*" + Regex.Escape(text);
        return int.Parse(Regex.Matches(Until(s => Regex.Matches(s, line).Count > nth), line)[nth].Groups[1].Value);
    }

    protected string Tap(string text) => Run($"tap {No(text)}");

    /// <summary>Opens the page's menu (its toolbar item menu.png) and chooses the item.</summary>
    protected string Menu(string item)
    {
        Run($"menu {Regex.Match(Until(s => s.Contains(".menu.png")), @"(\d)\.menu\.png").Groups[1].Value}");
        return Run("answer " + item);
    }
}

extern alias StandIn;
using System.Text.RegularExpressions;
using StandIn::Server;
using StandInPhone;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Settings and login jobs by use: the stand-in phone on a fresh storage folder, the stand-in server in-process.</summary>
public class PhoneTests : IAsyncLifetime
{
    StandInServer _server;
    Phone _phone;
    readonly string _folder = Directory.CreateTempSubdirectory("phone").FullName;

    public async Task InitializeAsync() => _server = await StandInServer.Start("http://127.0.0.1:0");

    public Task DisposeAsync()
    {
        _phone?.Stop();
        return _server.App.StopAsync();
    }

    /// <summary>Starts the app, ending the one before as a restart does; without the server its address stays the app's own.</summary>
    Phone Start(bool withServer = true)
    {
        _phone?.Stop();
        return _phone = Phone.Start(_folder, withServer ? _server.Url + "/" : null);
    }

    /// <summary>The number of the first element on screen whose line holds the text.</summary>
    static int No(Phone p, string text) => int.Parse(Regex.Match(p.Screen, @"(\d+)\. [^\n]*" + Regex.Escape(text)).Groups[1].Value);

    static string LogIn(Phone p, string password = "secret1")
    {
        var entries = Regex.Matches(p.Screen, @"(\d+)\. entry ").Select(m => m.Groups[1].Value).ToList();
        foreach (var (entry, text) in entries.Zip(new[] { "demo", "100", "ab", password })) p.Run($"type {entry} {text}");
        return p.Run("menu 1");
    }

    void Annotate(string text) => _server.Store.Users.Single(u => u.Initials == "ab").Settings.Annotation = text;

    [Fact]
    public void FirstStartOpensTheSettingsPage() => Assert.Contains("== Settings ==", Start().Screen);

    [Fact]
    public void LogInWarnsOfEmptyFieldsRefusesAWrongPasswordAndOpensTheMainPage()
    {
        var p = Start();
        Assert.Contains("Please fill in all fields.", p.Run("menu 1"));
        p.Run("answer OK");
        Assert.Contains("Wrong initials or password.", LogIn(p, "wrong"));
        Assert.Contains("== Settings ==", p.Run("answer OK"));
        Assert.Contains("image start.png", LogIn(p));
    }

    [Fact]
    public void RestartLogsInWithTheStoredCredentials()
    {
        LogIn(Start());
        Annotate("Welcome back");
        Assert.Contains("label Welcome back", Start().Screen);
    }

    [Fact]
    public void GermanChangesTheSettingsTextsAndStaysAfterLogin()
    {
        var p = Start();
        Assert.Contains("label Firmennummer", p.Run($"pick {No(p, "picker ")} German"));
        Assert.Contains("== BraleTec Zeit ==", LogIn(p));
    }

    [Fact]
    public void TestModeAddressIsUsedAlsoAfterARestart()
    {
        var p = Start(withServer: false);
        p.Run($"tap {No(p, "label Version")} 2");
        var testMode = No(p, "label Test Mode");
        p.Run($"toggle {testMode + 1}");
        p.Run($"type {testMode + 2} {_server.Url}/");
        p.Run($"tap {testMode + 3}");
        Assert.Contains("image start.png", LogIn(p));
        Annotate("Same server");
        Assert.Contains("label Same server", Start(withServer: false).Screen);
    }

    [Fact]
    public void ProtocolPageShowsCopiesAndClearsTheLog()
    {
        var p = Start();
        LogIn(p, "wrong");
        p.Run("answer OK");
        p.Run($"tap {No(p, "label Version")} 2");
        p.Run($"toggle {No(p, "label Debug Mode") + 1}");
        Assert.Contains("Wrong initials or password.", p.Run($"tap {No(p, "Protokoll")}"));
        Assert.Matches(@"(?s)~ clipboard: (?:(?!== Protocol).)*Wrong initials", p.Run("menu 2"));
        p.Run("menu 1");
        p.Run("back");
        var cleared = p.Run($"tap {No(p, "Protokoll")}");
        Assert.Contains("== Protocol ==", cleared);
        Assert.DoesNotContain("Wrong initials", cleared);
    }

    [Fact]
    public void ShareLogSharesAFileWithTheProtocolsLastLines()
    {
        var p = Start();
        LogIn(p, "wrong");
        p.Run("answer OK");
        var file = Regex.Match(p.Run($"tap {No(p, "button Share Log")}"), @"~ share file: .* (/\S+)").Groups[1].Value;
        Assert.Contains("Wrong initials or password.", File.ReadAllText(file));
    }

    [Fact]
    public void ResetAppForgetsTheSettingsSoTheNextStartIsAFirstStart()
    {
        var p = Start();
        LogIn(p);
        p.Run("menu 1");
        p.Run("answer Settings");
        p.Run($"tap {No(p, "button Reset App")}");
        var screen = Start().Screen;
        Assert.Contains("== Settings ==", screen);
        Assert.Contains("entry [] (App code)", screen);
    }
}

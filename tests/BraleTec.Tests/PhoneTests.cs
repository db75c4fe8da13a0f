/*
 * Drives the phone app's settings and login jobs through the PhoneJobTest helpers: first start,
 * empty and wrong logins, stored credentials, language, the test-mode address, the ringtone, the
 * protocol page, log sharing and reset. A restart calls Start again on the same storage folder, so
 * what the app saved carries over. The Annotation set on the server user then shows, as a label
 * after login, that the restarted app reached that server.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace BraleTec.Tests;

/// <summary>Settings and login jobs by use.</summary>
public class PhoneTests : PhoneJobTest
{
    const string Wrong = "Wrong initials or password.";

    void Annotate(string text) => User("ab").Settings.Annotation = text;

    [Fact]
    public void FirstStartOpensTheSettingsPage()
    {
        Start();
        Sees("== Settings ==");
    }

    [Fact]
    public void LogInWarnsOfEmptyFieldsRefusesAWrongPasswordAndOpensTheMainPage()
    {
        Start();
        // Logging in with every field still empty.
        Run("menu 1");
        Sees("Please fill in all fields.");
        Run("answer OK");
        LogIn(password: "wrong", sees: Wrong);
        Assert.Contains("== Settings ==", Run("answer OK"));
        LogIn();
    }

    [Fact]
    public void RestartLogsInWithTheStoredCredentialsAlsoAfterALoginThatFailedOffline()
    {
        LogIn();
        Menu("Settings");
        // The login fails with the network off; the restart after the network is back must still
        // log in with the stored credentials.
        Run("net off", "menu 1");
        Sees("-- alert");
        Run("net on");
        Annotate("Welcome back");
        Start();
        Sees("label Welcome back");
    }

    [Fact]
    public void GermanChangesTheSettingsTextsAndStaysAfterLogin()
    {
        Start();
        Run("pick {picker Language} German");
        Sees("label Firmennummer");
        LogIn(sees: "== BraleTec Zeit ==");
    }

    [Fact]
    public void TestModeAddressIsUsedAlsoAfterARestart()
    {
        Start(withServer: false);
        // Tapping the Version label twice shows test mode; the switch, the address entry and the
        // save button follow the Test Mode label as its +1, +2 and +3 elements.
        Run("tap {label Version} 2", "toggle {label Test Mode+1}", $"type {{label Test Mode+2}} {_server.Url}/", "tap {label Test Mode+3}");
        LogIn();
        Annotate("Same server");
        // Without a server address, the app can reach the server only through the test-mode
        // address it saved.
        Start(withServer: false);
        Sees("label Same server");
        Menu("Settings");
        Sees("switch on");
        Run("tap {label Version} 2");
        Sees($"entry [{_server.Url}/] ()");
        // Points to the same server under another host name, so the annotation proves the newly
        // saved address is used.
        var other = _server.Url.Replace("127.0.0.1", "localhost") + "/";
        Run($"type {{label Test Mode+2}} {other}", "tap {label Test Mode+3}", "menu 1");
        Annotate("Other address");
        Start(withServer: false);
        Sees("label Other address");
        Menu("Settings");
        Run("tap {label Version} 2");
        Sees($"entry [{other}] ()");
    }

    [Fact]
    public void PickedRingtoneShowsOnItsButtonAfterARestartAndACancelKeepsIt()
    {
        Start();
        Tap("button ...");
        // Choosing Helium closes the picker.
        Assert.DoesNotContain("-- picker:", Run("answer Helium"));
        Sees("button Helium");
        Start();
        Tap("button Helium");
        // Cancelling keeps Helium and raises no app error.
        var screen = Run("answer Cancel");
        Assert.DoesNotContain("app error", screen);
        Assert.Contains("button Helium", screen);
    }

    [Fact]
    public void ProtocolPageShowsCopiesAndClearsTheLog()
    {
        LogIn(password: "wrong", sees: Wrong);
        Run("answer OK", "tap {label Version} 2", "toggle {label Debug Mode+1}");
        Tap("Protokoll");
        Sees(Wrong);
        Run("menu 2");
        // The pattern requires "Wrong initials" to come after the clipboard line with no "==
        // Protocol" in between, so it is the copied log that matched, not the page text.
        Assert.Matches(@"(?s)~ clipboard: (?:(?!== Protocol).)*Wrong initials", Sees("~ clipboard: "));
        Run("menu 1", "back");
        Tap("Protokoll");
        Assert.DoesNotContain("Wrong initials", Sees("== Protocol =="));
    }

    [Fact]
    public void ShareLogSharesAFileWithTheProtocolsLastLines()
    {
        LogIn(password: "wrong", sees: Wrong);
        Run("answer OK");
        Tap("button Share Log");
        // The shared file's path is the last token on the share line.
        var file = Regex.Match(Sees("~ share file: "), @"~ share file: .* (/\S+)").Groups[1].Value;
        Assert.Contains(Wrong, File.ReadAllText(file));
    }

    [Fact]
    public void ResetAppForgetsTheSettingsSoTheNextStartIsAFirstStart()
    {
        LogIn();
        Menu("Settings");
        Run("back");
        Menu("Settings");
        Tap("button Reset App");
        Start();
        // After the reset, the App code entry is empty again.
        Assert.Contains("entry [] (App code)", Sees("== Settings =="));
    }
}

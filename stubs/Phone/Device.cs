// Stands in for the phone and MAUI's platform part: starts the app, runs its UI thread, shows the current page
// as text and carries out typed commands (touches, typing, device settings).
using System.Globalization;
using Acr.UserDialogs;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace StandInPhone;

sealed class Device
{
    readonly UiThread _ui = new();
    readonly Essentials _essentials = new();
    readonly List<Dialog> _dialogs = new();
    readonly List<string> _events = new();
    readonly List<object> _elements = new();
    readonly List<ToolbarItem> _menu = new();
    Window _window;

    public string Start(string folder, string serverUri = null)
    {
        _essentials.Folder = Directory.CreateDirectory(folder).FullName;
        _essentials.Print = Event;
        _ui.Crashed += e => Event("app error: " + e);
        _essentials.Install(_ui);
        DispatcherProvider.SetCurrent(_ui);
        Android.App.Application.StorageFolder = _essentials.Folder;
        Android.App.Application.AppAssembly = typeof(BraleTec.App).Assembly;
        UserDialogs.Toasted += text => Event("toast: " + text);
        _ui.Invoke(() =>
        {
            var app = BraleTec.MauiProgram.CreateMauiApp();
            if (serverUri != null) BraleTec.Parameters.Instance.WebServiceUri = serverUri;
            var services = new PhoneServices(app.Services, _dialogs);
            var context = new MauiContext(services);
            AndroidSystem.Start(services);
            var application = (Application)app.Services.GetRequiredService<IApplication>();
            _window = (Window)((IApplication)application).CreateWindow(new ActivationState(context));
            _window.DescendantAdded += (_, e) => Attach(e.Element as Page, context);
            var handler = new WindowHandler();
            handler.SetMauiContext(context);
            _window.Handler = handler;
            Attach(_window.Page, context);
            foreach (var page in _window.Page.Navigation.NavigationStack) Attach(page, context);
            ((IWindow)_window).Created();
            ((IWindow)_window).Activated();
            return 0;
        });
        _ui.Settle();
        return Show();
    }

    static void Attach(Page page, IMauiContext context)
    {
        if (page == null || page.Handler != null) return;
        var handler = new PageHandler(page is NavigationPage ? PageHandler.Navigation : null);
        handler.SetMauiContext(context);
        page.Handler = handler;
    }

    void Event(string text)
    {
        lock (_events) _events.Add(text);
    }

    public void Stop()
    {
        _ui.Stop();
        Essentials.Offline = false;
    }

    /// <summary>Carries out one command line and returns what the screen shows afterwards.</summary>
    public string Run(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return Show();
        var rest = words.Length > 1 ? words[1] : "";
        if (words[0] == "wait")
        {
            // The time passes on the phone: up to a second as on this machine, the rest at once on the phone's clock.
            var span = TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture));
            var now = TimeSpan.FromSeconds(Math.Min(span.TotalSeconds, 1));
            Thread.Sleep(now);
            Android.OS.SystemClock.Pass(span - now, () => _ui.Settle(30));
            _ui.Settle();
            return Show();
        }
        _ui.Invoke(() =>
        {
            try { Execute(words[0], rest); }
            catch (Exception e) when (e is Refused or FormatException) { Event($"cannot do '{line}': {e.Message}"); }
            catch (Exception e) { Event("app error: " + e); }
            return 0;
        });
        _ui.Settle();
        return Show();
    }

    T Element<T>(string number) where T : class =>
        _elements.ElementAtOrDefault(int.Parse(number) - 1) as T ?? throw new Refused($"element {number} is no {typeof(T).Name}");

    static T Enabled<T>(T element) where T : VisualElement =>
        element.IsEnabled ? element : throw new Refused("it is disabled");

    void Execute(string command, string rest)
    {
        var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string Arg(int i) => i < args.Length ? args[i] : throw new Refused("missing argument");
        switch (command)
        {
            case "show": break;
            case "tap": Tap(Element<object>(Arg(0)), args.Length > 1 ? int.Parse(args[1]) : 1); break;
            case "type":
                var input = Enabled(Element<InputView>(Arg(0)));
                // The whole text is set in one change, so TextChanged fires once rather than per
                // keystroke, and only an Entry then gets Completed, as if its return key were
                // pressed.
                input.Text = args.Length > 1 ? args[1] : "";
                (input as Entry)?.SendCompleted();
                break;
            case "pick":
                var picker = Enabled(Element<Picker>(Arg(0)));
                var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, Arg(1), StringComparison.OrdinalIgnoreCase)));
                picker.SelectedIndex = index >= 0 ? index : throw new Refused($"no item '{Arg(1)}'");
                break;
            case "toggle":
                var element = Element<VisualElement>(Arg(0));
                if (Enabled(element) is Switch sw) sw.IsToggled = !sw.IsToggled;
                else if (element is CheckBox box) box.IsChecked = !box.IsChecked;
                else throw new Refused("no switch");
                break;
            case "date": Enabled(Element<DatePicker>(Arg(0))).Date = DateTime.ParseExact(Arg(1), "yyyy-MM-dd", CultureInfo.InvariantCulture); break;
            case "time": Enabled(Element<TimePicker>(Arg(0))).Time = TimeSpan.ParseExact(Arg(1), @"hh\:mm", CultureInfo.InvariantCulture); break;
            case "menu":
                var item = _menu.ElementAtOrDefault(int.Parse(Arg(0)) - 1) ?? throw new Refused("no such menu item");
                if (!item.IsEnabled) throw new Refused("it is disabled");
                ((IMenuItemController)item).Activate();
                break;
            case "answer":
                var dialog = _dialogs.LastOrDefault() ?? throw new Refused("no dialog is open");
                if (!dialog.Answer(rest)) throw new Refused("not one of its choices");
                break;
            case "back":
                // When neither a dialog nor the page takes the back button, the app is only
                // reported closed and keeps its pages, where Android would leave it.
                if (_dialogs.LastOrDefault() is { } open) open.Back();
                else if (!(_window.Navigation.ModalStack.LastOrDefault() ?? _window.Page).SendBackButtonPressed()) Event("app closed by back");
                break;
            case "camera":
                _essentials.PictureFile = Path.GetFullPath(rest);
                ZXing.Net.Maui.Controls.CameraBarcodeReaderView.ShowPicture(_essentials.PictureFile);
                break;
            case "gps":
                _essentials.Position = rest == "off" ? null : new Location(double.Parse(Arg(0), CultureInfo.InvariantCulture),
                    double.Parse(Arg(1).Split(' ')[0], CultureInfo.InvariantCulture))
                { Accuracy = Arg(1).Split(' ').Length > 1 ? double.Parse(Arg(1).Split(' ')[1], CultureInfo.InvariantCulture) : 10 };
                break;
            case "net": _essentials.SetNetwork(rest == "on"); break;
            case "deny": Essentials.Denied.Add(rest); break;
            case "allow": Essentials.Denied.Remove(rest); break;
            default: throw new Refused("unknown command");
        }
    }

    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance);

    void Tap(object target, int taps)
    {
        if (target is Item item)
        {
            // Any mode but None sets SelectedItem, Multiple too, where a phone's CollectionView
            // adds the item to SelectedItems instead.
            if (item.List.SelectionMode != SelectionMode.None) item.List.SelectedItem = item.Data;
            target = item.View;
        }
        if (target is Link link)
        {
            // The web view asks the app first; unless the app cancels, it opens the page itself.
            if (!((IWebView)link.Web).Navigating(WebNavigationEvent.NewPage, link.Url)) link.Web.Source = link.Url;
            return;
        }
        if (target is not View view) throw new Refused("nothing to tap");
        Enabled(view);
        // As on Android, a view's gesture recognizers take its touches: a button with any does not click.
        if (view is Button button && view.GestureRecognizers.Count == 0) for (var i = 0; i < taps; i++) button.SendClicked();
        if (view is ImageButton imageButton && view.GestureRecognizers.Count == 0) for (var i = 0; i < taps; i++) imageButton.SendClicked();
        // A touch nothing on the view takes goes on to the layout around it.
        while (view is not (Button or ImageButton) && view.Parent is View parent && !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) view = parent;
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == taps))
            SendTapped.Invoke(tap, [view, null]);
    }

    sealed class Refused(string message) : Exception(message);

    /// <summary>A row of a collection view: its item and the view made from the item template.</summary>
    sealed record Item(SelectableItemsView List, object Data, View View);

    /// <summary>A link in a web view's page.</summary>
    sealed record Link(WebView Web, string Url);

    string Show() => _ui.Invoke(Render);

    string Render()
    {
        var text = new StringBuilder();
        lock (_events)
        {
            foreach (var e in _events) text.Append("~ ").AppendLine(e);
            _events.Clear();
        }
        _elements.Clear();
        _menu.Clear();
        var page = _window.Navigation.ModalStack.LastOrDefault() ?? _window.Page;
        while (page is NavigationPage navigation) page = navigation.CurrentPage;
        text.AppendLine($"== {page?.Title} ==");
        if (page != null)
        {
            _menu.AddRange(page.ToolbarItems);
            if (_menu.Count > 0)
                text.AppendLine("menu: " + string.Join("  ", _menu.Select((m, i) => $"{i + 1}.{(string.IsNullOrEmpty(m.Text) ? Picture(m.IconImageSource) : m.Text)}{(m.IsEnabled ? "" : " (disabled)")}")));
            Walk(page, 0, text);
        }
        foreach (var dialog in _dialogs) text.AppendLine("-- " + dialog.Text.Replace("\n", "\n   "));
        foreach (var n in Android.App.NotificationManager.Shown.Values) text.AppendLine($"-- notification: {n.Title}: {n.Text.ReplaceLineEndings("\n   ")}");
        if (UserDialogs.CurrentLoading != null) text.AppendLine("-- loading: " + UserDialogs.CurrentLoading);
        return text.ToString();
    }

    void Walk(Element element, int depth, StringBuilder text)
    {
        if (element is VisualElement { IsVisible: false }) return;
        var line = Describe(element);
        if (line != null)
        {
            _elements.Add(element);
            var disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            text.Append($"{_elements.Count,3}. {new string(' ', depth * 2)}{line}{disabled}".Replace("\n", "\n       ")).AppendLine();
        }
        if (element is SelectableItemsView list)
        {
            // As the platform's adapter does, a header view joins the list's logical children (and its binding context).
            if (list.Header is Element header)
            {
                if (header.Parent == null) list.AddLogicalChild(header);
                Walk(header, depth, text);
            }
            // Each item gets a fresh view from its template on every render, all at once, while a
            // phone's CollectionView makes views only for rows on screen and reuses them; the
            // footer and empty view are never shown.
            foreach (var data in list.ItemsSource ?? Array.Empty<object>())
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(data, list) : list.ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = data?.ToString() };
                view.BindingContext = data;
                view.Parent = list;
                _elements.Add(new Item(list, data, view));
                var selected = Equals(list.SelectedItem, data) ? " (selected)" : "";
                text.AppendLine($"{_elements.Count,3}. {new string(' ', depth * 2)}item{selected}");
                Walk(view, depth + 1, text);
            }
            return;
        }
        if (element is WebView web)
        {
            foreach (Match link in Regex.Matches((web.Source as HtmlWebViewSource)?.Html ?? "", @"<a\s[^>]*href=""([^""]*)""[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                _elements.Add(new Link(web, WebUtility.HtmlDecode(link.Groups[1].Value)));
                text.AppendLine($"{_elements.Count,3}. {new string(' ', depth * 2)}  link {WebText(new HtmlWebViewSource { Html = link.Groups[2].Value })}");
            }
            return;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>()) Walk(child, depth, text);
    }

    static string Describe(Element element) => element switch
    {
        Label l => "label " + (l.FormattedText?.ToString() ?? l.Text),
        Entry e => $"entry [{(e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text)}] ({e.Placeholder})",
        Editor e => $"editor [{e.Text}] ({e.Placeholder})",
        SearchBar s => $"search [{s.Text}] ({s.Placeholder})",
        Button b => $"button {(string.IsNullOrEmpty(b.Text) ? Picture(b.ImageSource) : b.Text)}",
        Image i => "image " + Picture(i.Source),
        ImageButton i => "image button " + Picture(i.Source),
        Picker p => $"picker {p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-")} {{{string.Join(" | ", p.Items)}}}",
        Switch s => $"switch {(s.IsToggled ? "on" : "off")}",
        CheckBox c => $"checkbox {(c.IsChecked ? "on" : "off")}",
        DatePicker d => $"date {d.Date:yyyy-MM-dd}",
        TimePicker t => $"time {t.Time:hh\\:mm}",
        WebView w => "web " + WebText(w.Source),
        SelectableItemsView => "list",
        _ => null,
    };

    static string Picture(ImageSource source) => source switch
    {
        FileImageSource f => Path.GetFileName(f.File),
        UriImageSource u => u.Uri?.ToString(),
        null => "-",
        _ => "(picture)",
    };

    static string WebText(WebViewSource source)
    {
        // A page given by URL is never fetched, so only its address shows, and links are found in
        // HTML sources only.
        if (source is UrlWebViewSource url) return url.Url;
        var html = (source as HtmlWebViewSource)?.Html ?? "";
        html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"</t[dh]>", " | ", RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"<br\s*/?>|</(p|div|tr|h\d|li|table)>", "\n", RegexOptions.IgnoreCase);
        html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", ""));
        return string.Join("\n", html.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0));
    }
}

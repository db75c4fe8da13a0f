// Stands in for the platform's window and page handlers (the native views) and its alert, action sheet and
// prompt dialogs, which MAUI looks up as keyed services of the window's MauiContext; and the system's pickers.
using Microsoft.Extensions.DependencyInjection;

namespace StandInPhone;

sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
{
    protected override object CreatePlatformElement() => new();
}

sealed class PageHandler(CommandMapper commands = null) : ElementHandler<IView, object>(new PropertyMapper<IView, PageHandler>(), commands), IViewHandler
{
    /// <summary>A navigation page's handler carries out each push or pop at once and reports it finished with the new stack.</summary>
    public static readonly CommandMapper<IView, PageHandler> Navigation = new()
    {
        [nameof(IStackNavigation.RequestNavigation)] = (handler, view, request) =>
            ((BindableObject)view).Dispatcher.Dispatch(() => ((IStackNavigation)view).NavigationFinished(((NavigationRequest)request).NavigationStack)),
    };

    protected override object CreatePlatformElement() => new();
    public bool HasContainer { get; set; }
    public object ContainerView => null;
    IView IViewHandler.VirtualView => VirtualView;
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => new(widthConstraint, heightConstraint);
    public void PlatformArrange(Rect frame) { }
}

/// <summary>An open alert, action sheet or prompt; Answer returns false when the text is not one of its choices.</summary>
sealed class Dialog
{
    public string Text;
    public Func<string, bool> Answer;
    public Action Back;
}

/// <summary>The app's services plus the phone's dialogs.</summary>
sealed class PhoneServices(IServiceProvider app, List<Dialog> dialogs) : IServiceProvider, IKeyedServiceProvider
{
    public object GetService(Type serviceType) => app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)Alert,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)Sheet,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)Prompt,
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} '{serviceKey}'");

    Task<T> Open<T>(string text, Func<string, (bool ok, T result)> choose, T back)
    {
        var done = new TaskCompletionSource<T>();
        var dialog = new Dialog { Text = text };
        dialog.Answer = answer =>
        {
            var (ok, result) = choose(answer);
            if (ok) { dialogs.Remove(dialog); done.SetResult(result); }
            return ok;
        };
        dialog.Back = () => { dialogs.Remove(dialog); done.SetResult(back); };
        dialogs.Add(dialog);
        return done.Task;
    }

    static bool Is(string answer, string choice) => choice != null && string.Equals(answer, choice, StringComparison.OrdinalIgnoreCase);

    Task<bool> Alert(Page page, AlertArguments a) =>
        Open($"alert: {a.Title}\n{a.Message}\n[{string.Join("] [", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]",
            s => (Is(s, a.Accept) || Is(s, a.Cancel), Is(s, a.Accept)), false);

    Task<string> Sheet(Page page, ActionSheetArguments a)
    {
        var choices = new[] { a.Destruction }.Concat(a.Buttons ?? []).Append(a.Cancel).Where(b => b != null).ToList();
        return Open($"sheet: {a.Title}\n[{string.Join("] [", choices)}]",
            s => (choices.Any(c => Is(s, c)), choices.FirstOrDefault(c => Is(s, c))), a.Cancel);
    }

    Task<string> Prompt(Page page, PromptArguments a) =>
        Open($"prompt: {a.Title}\n{a.Message}\n({a.Placeholder}) [{a.Accept}] [{a.Cancel}]",
            s => (true, Is(s, a.Cancel) ? null : s), null);

    /// <summary>A system picker listing the items, with Cancel; ends with the chosen item, or null when cancelled.</summary>
    public Task<string> Choose(string title, IReadOnlyList<string> items) =>
        Open($"picker: {title}\n[{string.Join("] [", items.Append("Cancel"))}]",
            s => (Is(s, "Cancel") || items.Any(i => Is(s, i)), items.FirstOrDefault(i => Is(s, i))), null);
}

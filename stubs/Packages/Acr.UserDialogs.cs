// Stand-in for the Acr.UserDialogs package: prompt through the current page, loading text and toasts
// kept for the host and written to the console.
using Microsoft.Maui.Controls;

namespace Acr.UserDialogs
{
    public enum InputType { Default }

    public enum MaskType { Black }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public bool IsCancellable { get; set; } = true;
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public bool Ok => Text != null;
        public string Text { get; init; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>The loading text on screen, null when none is shown.</summary>
        public static string CurrentLoading { get; private set; }
        public static string LastToast { get; private set; }
        public static event Action<string> LoadingChanged;
        public static event Action<string> Toasted;

        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var text = await CurrentPage().DisplayPromptAsync(config.Title, config.Message, config.OkText,
                config.IsCancellable ? "Cancel" : null, keyboard: Keyboard.Default);
            return new PromptResult { Text = text };
        }

        /// <summary>
        /// Nothing is drawn and the mask type is ignored, where the package shows a loading dialog
        /// over the app.
        /// </summary>
        public void ShowLoading(string title, MaskType maskType)
        {
            CurrentLoading = title ?? string.Empty;
            Console.WriteLine("[Loading] " + CurrentLoading);
            LoadingChanged?.Invoke(CurrentLoading);
        }

        public void HideLoading()
        {
            if (CurrentLoading == null) return;
            CurrentLoading = null;
            Console.WriteLine("[Loading] hidden");
            LoadingChanged?.Invoke(null);
        }

        /// <summary>
        /// The dismiss timer is ignored and nothing appears on screen, where the package shows a
        /// toast that closes after that time.
        /// </summary>
        public void Toast(string title, TimeSpan dismissTimer)
        {
            LastToast = title;
            Console.WriteLine("[Toast] " + title);
            Toasted?.Invoke(title);
        }

        static Page CurrentPage()
        {
            var root = Application.Current?.Windows.FirstOrDefault()?.Page
                ?? throw new InvalidOperationException("No page is shown");
            var page = root.Navigation.ModalStack.LastOrDefault() ?? root;
            while (true)
            {
                if (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
                else if (page is FlyoutPage flyout && flyout.Detail != null) page = flyout.Detail;
                else return page;
            }
        }
    }
}

// Stand-in for the CommunityToolkit.Maui package: the status bar behavior, text validation,
// ToObservableCollection and a FileSaver that writes into the phone's storage folder.
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new(source);
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>No status bar here: it only holds the values.</summary>
    public class StatusBarBehavior : Behavior<Page>
    {
        /// <summary>
        /// These are plain properties here, so bindings and styles cannot set them, unlike the
        /// package, where both are bindable properties.
        /// </summary>
        public Color StatusBarColor { get; set; }
        public StatusBarStyle StatusBarStyle { get; set; }
    }

    /// <summary>Takes the binding context of the element it is attached to.</summary>
    public abstract class ValidationBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidationBehavior), false, BindingMode.OneWayToSource);

        public bool IsValid { get => (bool)GetValue(IsValidProperty); set => SetValue(IsValidProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;
    }

    /// <summary>Valid when the input view holds text.</summary>
    public class TextValidationBehavior : ValidationBehavior
    {
        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            if (bindable is InputView input)
            {
                input.TextChanged += OnTextChanged;
                IsValid = !string.IsNullOrEmpty(input.Text);
            }
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            if (bindable is InputView input) input.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e) => IsValid = !string.IsNullOrEmpty(e.NewTextValue);
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public record FileSaverResult(string FilePath, Exception Exception)
    {
        public bool IsSuccessful => Exception == null;
    }

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, IProgress<double> progress, CancellationToken cancellationToken = default);
    }

    /// <summary>Saves into the app data folder, or a folder under the user's home when the host set none.</summary>
    public class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        /// <summary>
        /// No folder picker opens and progress is never reported: the file goes straight into the
        /// app data folder, where the package lets the user choose where to save and reports
        /// progress while writing.
        /// </summary>
        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, IProgress<double> progress, CancellationToken cancellationToken = default)
        {
            try
            {
                string folder;
                try { folder = FileSystem.AppDataDirectory; }
                catch (NotImplementedException)
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PhoneStorage");
                }
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, fileName);
                await using (var file = File.Create(path))
                    await stream.CopyToAsync(file, cancellationToken);
                Console.WriteLine("[FileSaver] saved " + path);
                return new FileSaverResult(path, null);
            }
            catch (Exception ex)
            {
                return new FileSaverResult(null, ex);
            }
        }
    }
}

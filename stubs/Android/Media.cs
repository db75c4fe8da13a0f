// Stand-in for Mono.Android's Android.Media, Android.Widget and Android.Net: sound and toast go to the console, the
// ringtone picker offers the phone's few tones on its screen, URIs are plain strings.
using Android.Content;

namespace Android.Media
{
    public class MediaPlayer
    {
        string source;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => source = fd.ToString();
        public event EventHandler Completion;
        public void Prepare() { }
        /// <summary>
        /// Completion fires at once in this stub, unlike Android, which raises it when playback
        /// reaches the end.
        /// </summary>
        public void Start() { Console.WriteLine($"[Android speaker] plays {source}"); Completion?.Invoke(this, EventArgs.Empty); }
        public void Release() { }
    }

    public enum RingtoneType { Alarm = 4 }

    public static class RingtoneManager
    {
        public const string ActionRingtonePicker = "android.intent.action.RINGTONE_PICKER";
        public const string ExtraRingtoneTitle = "android.intent.extra.ringtone.TITLE";
        public const string ExtraRingtoneShowSilent = "android.intent.extra.ringtone.SHOW_SILENT";
        public const string ExtraRingtoneShowDefault = "android.intent.extra.ringtone.SHOW_DEFAULT";
        public const string ExtraRingtoneExistingUri = "android.intent.extra.ringtone.EXISTING_URI";
        public const string ExtraRingtonePickedUri = "android.intent.extra.ringtone.PICKED_URI";

        /// <summary>The phone's tones by URI.</summary>
        static readonly Dictionary<string, string> tones = new()
        {
            ["content://media/internal/audio/media/31"] = "Argon",
            ["content://media/internal/audio/media/32"] = "Helium",
            ["content://media/internal/audio/media/33"] = "Oxygen",
        };

        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse($"content://settings/system/{type.ToString().ToLowerInvariant()}_alert");

        /// <summary>
        /// Any URI outside the three tones, even the one from GetDefaultUri, throws
        /// KeyNotFoundException in this stub, while Android returns a ringtone or null.
        /// </summary>
        public static Ringtone GetRingtone(Context context, Net.Uri ringtoneUri) => new(tones[ringtoneUri.ToString()]);

        /// <summary>The picker's screen: the user chooses a tone; its result holds the tone's URI, null when cancelled.</summary>
        internal static async Task<Intent> Pick(Intent picker)
        {
            var title = await App.Application.Choose(picker.GetStringExtra(ExtraRingtoneTitle), tones.Values.ToList());
            return title == null ? null : new Intent().PutExtra(ExtraRingtonePickedUri, Net.Uri.Parse(tones.Single(t => t.Value == title).Key));
        }
    }

    public class Ringtone(string title)
    {
        public string GetTitle(Context context) => title;
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast
    {
        readonly string text;

        Toast(string text) => this.text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);
        public void Show() => Console.WriteLine($"[Android toast] {text}");
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uri;

        Uri(string uri) => this.uri = uri;

        public static Uri Parse(string uriString) => new(uriString);
        public override string ToString() => uri;
    }
}

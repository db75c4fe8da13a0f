// Stand-in for Mono.Android's Android.Media, Android.Widget and Android.Net: sound, ringtone and toast go to the
// console, URIs are plain strings.
using Android.Content;

namespace Android.Media
{
    public class MediaPlayer
    {
        string source;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => source = fd.ToString();
        public void Prepare() { }
        public void Start() => Console.WriteLine($"[Android speaker] plays {source}");
    }

    public enum RingtoneType { Alarm = 4 }

    public static class RingtoneManager
    {
        public const string ActionRingtonePicker = "android.intent.action.RINGTONE_PICKER";
        public const string ExtraRingtoneTitle = "android.intent.extra.ringtone.TITLE";
        public const string ExtraRingtoneShowSilent = "android.intent.extra.ringtone.SHOW_SILENT";
        public const string ExtraRingtoneShowDefault = "android.intent.extra.ringtone.SHOW_DEFAULT";
        public const string ExtraRingtoneExistingUri = "android.intent.extra.ringtone.EXISTING_URI";

        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse($"content://settings/system/{type.ToString().ToLowerInvariant()}_alert");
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

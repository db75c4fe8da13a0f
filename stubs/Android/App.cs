// Stand-in for Mono.Android's Android.App: the app's context and current activity, which gets the result of the
// ringtone picker it starts, alarms that fire broadcast receivers on the phone's clock, notifications kept in a
// list and printed to the console, alert dialog builder; and MAUI's MauiAppCompatActivity over that activity.
using System.Reflection;
using Android.Content;

namespace Android.App
{
    public static class Application
    {
        /// <summary>Root of the phone's storage for this app; the host sets it.</summary>
        public static string StorageFolder { get; set; } = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".android-standin");
        /// <summary>The installed app; when unset, the first assembly that asks for its package.</summary>
        public static Assembly AppAssembly { get; set; }
        public static Context Context { get; } = new();
        public static Activity CurrentActivity { get; set; } = new();
        /// <summary>The phone's screen asking the user to choose one of the items under a title; ends with the chosen
        /// item, or null when the user cancels. The host sets it.</summary>
        public static Func<string, IReadOnlyList<string>, Task<string>> Choose { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        /// <summary>Opens the ringtone picker on the phone's screen; the pick, or the cancel, comes back to
        /// OnActivityResult with the request code, as Android does.</summary>
        public async void StartActivityForResult(Intent intent, int requestCode)
        {
            var picked = await Media.RingtoneManager.Pick(intent);
            OnActivityResult(requestCode, picked == null ? Result.Canceled : Result.Ok, picked);
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>The activity the launcher starts.</summary>
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    public class PendingIntent
    {
        static readonly Dictionary<string, PendingIntent> pending = new();
        readonly Context context;
        Intent intent;

        PendingIntent(Context context, Intent intent) { this.context = context; this.intent = intent; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var key = $"{requestCode}|{intent.Component}|{intent.Action}|{intent.Data}";
            lock (pending)
            {
                if (!pending.TryGetValue(key, out var p)) return pending[key] = new(context, intent);
                if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) p.intent = intent;
                return p;
            }
        }

        internal void Send() => ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(context, intent);
    }

    public enum AlarmType { RtcWakeup = 0 }

    public class AlarmManager
    {
        static readonly Dictionary<PendingIntent, IDisposable> alarms = new();

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (alarms)
            {
                Cancel(operation);
                alarms[operation] = Android.OS.SystemClock.At(triggerAtMillis, () =>
                {
                    lock (alarms) if (!alarms.Remove(operation)) return;
                    operation.Send();
                });
            }
        }

        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => SetExact(type, triggerAtMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (alarms) if (alarms.Remove(operation, out var timer)) timer.Dispose();
        }
    }

    public enum NotificationImportance { Default = 3 }
    public enum NotificationPriority { High = 1 }

    public record NotificationChannel(string Id, string Name, NotificationImportance Importance);
    public record Notification(string ChannelId, string Title, string Text, int SmallIcon);

    public class NotificationManager
    {
        static readonly SortedDictionary<int, Notification> shown = new();
        static readonly HashSet<string> channels = new();

        /// <summary>The notifications in the status bar, until cancelled.</summary>
        public static IReadOnlyDictionary<int, Notification> Shown { get { lock (shown) return new SortedDictionary<int, Notification>(shown); } }

        public static NotificationManager FromContext(Context context) => new();

        public void CreateNotificationChannel(NotificationChannel channel) { lock (shown) channels.Add(channel.Id); }

        public void Notify(int id, Notification notification)
        {
            lock (shown)
            {
                if (!channels.Contains(notification.ChannelId)) return;
                // As on Android, a small icon that is no drawable of the phone or the app is a bad notification.
                if (!Android.Resource.Exists(notification.SmallIcon)) { Console.WriteLine($"[Android notification] #{id} bad notification: no icon {notification.SmallIcon}"); return; }
                shown[id] = notification;
            }
            Console.WriteLine($"[Android notification] #{id} {notification.Title}: {notification.Text}");
        }

        public void Cancel(int id)
        {
            lock (shown) if (!shown.Remove(id)) return;
            Console.WriteLine($"[Android notification] #{id} cancelled");
        }

        public void CancelAll()
        {
            lock (shown) shown.Clear();
            Console.WriteLine("[Android notification] all cancelled");
        }
    }

    public class AlertDialog(string title, string message)
    {
        public void Show() => Console.WriteLine($"[Android dialog] {title}: {message}");

        /// <summary>Builds a dialog; nothing shows until it is shown.</summary>
        public class Builder
        {
            string title, message;

            public Builder(Context context) { }
            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetIcon(int iconId) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public AlertDialog Create() => new(title, message);
        }
    }
}

namespace Microsoft.Maui
{
    /// <summary>The activity that hosts a MAUI app; the host runs the app's window itself.</summary>
    public class MauiAppCompatActivity : Android.App.Activity { }
}

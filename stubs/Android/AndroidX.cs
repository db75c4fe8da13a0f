// Stand-in for AndroidX.Core (AndroidX.Core.App, AndroidX.Core.Content): notifications through the Android.App
// stand-in, permissions granted when asked and kept in a file under the storage folder.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        readonly NotificationManager manager = new();

        public static NotificationManagerCompat From(Context context) => new();

        public void CreateNotificationChannel(NotificationChannel channel) => manager.CreateNotificationChannel(channel);
        public void Notify(int id, Notification notification) => manager.Notify(id, notification);
        public void CancelAll() => manager.CancelAll();
    }

    public class NotificationCompat
    {
        public class Builder
        {
            readonly string channelId;
            string title, text;
            int icon;

            public Builder(Context context, string channelId) => this.channelId = channelId;

            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetSmallIcon(int icon) { this.icon = icon; return this; }
            /// <summary>
            /// Auto-cancel and priority are ignored in this stub, unlike AndroidX, which stores
            /// them on the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetPriority(int priority) => this;
            public Notification Build() => new(channelId, title, text, icon);
        }
    }

    public static class ActivityCompat
    {
        /// <summary>The user on this machine allows what is asked.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // Every permission is granted without asking in this stub, unlike Android, which shows
            // a dialog and reports the outcome to the activity.
            foreach (var p in permissions) Console.WriteLine($"[Android dialog] allow {p}? Allowed");
            Directory.CreateDirectory(Android.App.Application.StorageFolder);
            File.AppendAllLines(Content.ContextCompat.GrantedFile, permissions);
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        internal static string GrantedFile => Path.Combine(Application.StorageFolder, "granted_permissions.txt");

        public static Permission CheckSelfPermission(Context context, string permission) =>
            File.Exists(GrantedFile) && File.ReadAllLines(GrantedFile).Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

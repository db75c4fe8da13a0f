using Android.Content;
using AndroidX.Core.App;   // Using AndroidX
using Android.OS;          // For Build.VERSION
using Android.App;         // For NotificationChannel, etc.

namespace BraleTec.Droid
{
    /// <summary>
    /// Not exported, so only broadcasts from this app, such as the scheduled alarm, reach it.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationReceiver : BroadcastReceiver
    {
        // We use a constant channel ID:
        public const string ChannelId = "local_notifications_channel_123";

        /// <summary>
        /// Each missing extra falls back to a default, so a bare intent still produces a
        /// notification.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            string title = intent.GetStringExtra("title") ?? "Reminder";
            string message = intent.GetStringExtra("message") ?? "Time’s up!";
            string id = intent.GetStringExtra("id") ?? "default_id";

            var notificationManager = NotificationManagerCompat.From(context);

            // 1) Create channel if Oreo or above (API 26+)
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Creating a channel that already exists is a no-op, so calling this on every
                // broadcast is harmless. The ChannelId constant must stay stable, or users lose
                // their channel settings.
                var channel = new NotificationChannel(
                    NotificationReceiver.ChannelId,
                    "Reminders",
                    NotificationImportance.Default
                );
                // On API 26 and later, a notification on a channel that has not been created is
                // not shown.
                notificationManager.CreateNotificationChannel(channel);
            }

            // 2) Build the notification using AndroidX NotificationCompat
            var builder = new NotificationCompat.Builder(context, NotificationReceiver.ChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(context.ApplicationInfo.Icon)
                .SetAutoCancel(true)
                // For an alarm-like effect, set priority high:
                .SetPriority((int)NotificationPriority.High);

            // 3) Notify
            notificationManager.Notify(DroidNotificationService.RequestCode(id), builder.Build());
        }
    }
}

using Android.Content;
using AndroidX.Core.App;
using Android.OS;
using Java.Lang;
using BraleTec;

namespace BraleTec.Droid
{
    /// <summary>
    /// Schedules and cancels one-shot reminder alarms that fire NotificationReceiver; each alarm is
    /// keyed by a hash of its string id that, unlike string.GetHashCode, is the same in every
    /// process, so an alarm set before the app restarted is still replaced or cancelled.
    /// </summary>
    public static class DroidNotificationService
    {
        /// <summary>The alarm's request code and the notification's number for the id.</summary>
        internal static int RequestCode(string id) => id.Aggregate(17, (h, c) => h * 31 + c);

        /// <summary>
        /// Calling again with the same id replaces the pending alarm, because the request code and
        /// intent match and UpdateCurrent is set.
        /// </summary>
        public static void ScheduleNotification(string id, string message, int minutesFromNow)
        {
            try
            {
                var context = Android.App.Application.Context;

                // Create an intent for the NotificationReceiver
                Intent intent = new Intent(context, typeof(NotificationReceiver));
                // These extras are read back by NotificationReceiver under the same keys, so
                // renaming one here needs the same change there.
                intent.PutExtra("id", id);
                intent.PutExtra("title", "BraleTec Alarm");         // Notification title
                intent.PutExtra("message", message);                 // Notification text

                // Create a pending intent
                var pendingIntent = Android.App.PendingIntent.GetBroadcast(
                    context,
                    RequestCode(id),
                    intent,
                    Android.App.PendingIntentFlags.UpdateCurrent | Android.App.PendingIntentFlags.Immutable
                );

                // Wall-clock epoch milliseconds, matching RtcWakeup. For example, 5 minutes adds
                // 300000 ms. The product is computed in long, so it does not overflow.
                long triggerTime = Java.Lang.JavaSystem.CurrentTimeMillis() + (minutesFromNow * 60 * 1000L);

                var alarmManager = (Android.App.AlarmManager)context.GetSystemService(Context.AlarmService);
                // For modern Android, use SetExactAndAllowWhileIdle if important
                if(Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    // Allow-while-idle lets the alarm fire in Doze mode, where a plain SetExact
                    // would be deferred.
                    alarmManager.SetExactAndAllowWhileIdle(Android.App.AlarmType.RtcWakeup, triggerTime, pendingIntent);
                }
                else
                {
                    alarmManager.SetExact(Android.App.AlarmType.RtcWakeup, triggerTime, pendingIntent);
                }

                Android.Util.Log.Info("NotificationService", $"Scheduled notification '{id}' in {minutesFromNow} minute(s).");
            }
            catch (Java.Lang.Exception ex)
            {
                // Only Java exceptions are caught, so a .NET exception such as a null id escapes
                // to the caller.
                Android.Util.Log.Error("NotificationService_ScheduleNotification", ex.Message);
            }
        }

        /// <summary>
        /// Cancel only works if the intent and request code match the ones used when scheduling;
        /// extras are ignored in that match.
        /// </summary>
        public static void CancelNotification(string id)
        {
            try
            {
                var context = Android.App.Application.Context;

                var intent = new Intent(context, typeof(NotificationReceiver));
                var pendingIntent = Android.App.PendingIntent.GetBroadcast(
                    context,
                    RequestCode(id),
                    intent,
                    Android.App.PendingIntentFlags.UpdateCurrent | Android.App.PendingIntentFlags.Immutable
                );

                var alarmManager = (Android.App.AlarmManager)context.GetSystemService(Context.AlarmService);
                // This removes only the pending alarm whose request code is the hash of id.
                alarmManager.Cancel(pendingIntent);

                // Also remove any existing notification in the bar
                NotificationManagerCompat.From(context)?.CancelAll();

                Android.Util.Log.Info("NotificationService", $"Canceled notification '{id}'.");
            }
            catch (Java.Lang.Exception ex)
            {
                Android.Util.Log.Error("NotificationService_CancelNotification", ex.Message);
            }
        }
    }
}

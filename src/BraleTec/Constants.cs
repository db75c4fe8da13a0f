using Android.Content;
using System;

namespace BraleTec
{
    public static class Constants
    {
        /// <summary>
        /// 30 * 1000 ms gives 30000 ms between log messages.
        /// </summary>
        public const int DELAY_BETWEEN_LOG_MESSAGES = 30 * 1000; // 30 Seconds

        // Id of the Persistent service notification
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;

        // Nam eof preference storing service state
        public const string SERVICE_STARTED_KEY = "has_service_been_started";

        // Name of message passed in notification broadcast
        public const string BROADCAST_MESSAGE_KEY = "broadcast_message";

        // Action for local broadcast of notification
        // Used in the TimerAlarmService
        public const string NOTIFICATION_BROADCAST_ACTION = "BraleTec.Notification.Action";

        // Actions used in intents that wake up the GpsTrackingService
        public const string ACTION_START_SERVICE = "BraleTec.action.START_SERVICE";
        /// <summary>
        /// Intent action strings must match those the receiving service checks for.
        /// </summary>
        public const string ACTION_STOP_SERVICE = "BraleTec.action.STOP_SERVICE";
        public const string ACTION_RESTART_TIMER = "BraleTec.action.RESTART_TIMER";
        public const string ACTION_MAIN_ACTIVITY = "BraleTec.action.MAIN_ACTIVITY";

        // Parameters passed to the gps tracking servce
        public const string INTENT_INTERVALMINUTES = "interval_minutes";

        public const int WEBSERVICE_TIMEOUT_SECONDS = 30;
        /// <summary>
        /// Picture uploads get 300 seconds instead of 30, as a large upload can take much longer.
        /// </summary>
        public const int WEBSERVICE_SENDPICTURES_TIMEOUT_SECONDS = 300;
        public const int WEBSERVICE_SYNC_DELAY_MS = 100;

        /// <summary>
        /// 5 * 60 gives 300 seconds as the maximum accepted age of a GPS fix.
        /// </summary>
        public const double GPS_ACCEPTED_TIMESTAMP_S = 5 * 60d;  // Punktierung ist nicht älter als 5 Minuten

        // Double-Click has to be within x milliseconds
        public const long DOUBLE_CLICK_TIME_MS = 2000;

        // Constant that stores the key to store pending jobs
        public  const string PENDING_JOBS = "BraleTec.PendingJobs";

        /// <summary>
        /// JPEG quality on a 0 to 100 scale.
        /// </summary>
        public const int JPEG_COMPRESSION = 75;

        // Pictures get reduced to this size before sending
        public const int SEND_PICTURE_RESOLUTION_X = 1280;
        /// <summary>
        /// X and Y share the same 1280 limit as SEND_PICTURE_RESOLUTION; keep all three equal when
        /// changing one.
        /// </summary>
        public const int SEND_PICTURE_RESOLUTION_Y = 1280;
        public const int SEND_PICTURE_RESOLUTION = 1280;

        // Id of the notification alarm
        public const int NOTIFICATION_ALARM_ID = 1337;
    }
}

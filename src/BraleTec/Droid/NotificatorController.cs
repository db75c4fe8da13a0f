/*
 * Implements INotificator on Android. Notify builds a native alert dialog whose buttons can open a
 * Play Store page, and picks an icon, vibration and sound from the message type. It then logs the
 * call and shows either that dialog or a MAUI alert on the UI thread. Remind, Vibrate and
 * PlaySound give sound and vibration feedback, ShowToastMessage shows a short toast, SetRingtone
 * opens the system ringtone picker, and CancelNotification clears the alarm notification. The
 * context given to the constructor serves system services, the package manager and assets, while
 * dialogs, the store and the picker start from the current activity.
 */
using Android.OS;
using System;
using Android.Net;
using Android.App;
using Android.Media;
using Android.Widget;
using BraleTec;
using System.IO;
using Android.Content.Res;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace BraleTec.Droid
{
    class NotificatorController : INotificator
    {
        /// <summary>
        /// Looked up again from the context by each method that vibrates, and assigned before every
        /// use.
        /// </summary>
        private Vibrator vibrator;
        private readonly Android.Content.Context context;

        public NotificatorController(Android.Content.Context _Context)
        {
            context = _Context;
        }
        /// <summary>
        /// MessageType Warning (1) and Error (2) vibrate and play error.wav with different icons,
        /// Information (3) sets an icon only, and any other value adds no icon or sound.
        /// </summary>
        public void Notify(string MessageCaption, string Message, int MessageType, bool ShowMessage = true, bool NewVersionRequired = false)
        {
            // A dialog and the store it opens need an activity; the application context has no window.
            var current = Android.App.Application.CurrentActivity;
            var builder = new Android.App.AlertDialog.Builder(current);
            builder.SetTitle(MessageCaption);
            builder.SetMessage(Message);
            builder.SetCancelable(true);
            // True while the dialog has a button that opens the store. Only then is the native
            // dialog shown; otherwise a MAUI alert takes its place.
            var storeButton = true;

            // The update button is offered only when the Play Store installed this package and the
            // caller asks for a new version. OK then opens this app's store page, and Cancel just
            // closes the dialog.
            if (context.PackageManager.GetInstallerPackageName("com.ralvatia_ag_informatik.braletec") == "com.android.vending" & NewVersionRequired == true)
            {
                // Der Installer ist der Play Store, so dass die den Store öffnen's wenn OK gedrückt wurde.
                builder.SetNegativeButton(App.GetString("Field_Cancel"), (a, b) => { });
                builder.SetPositiveButton("OK", (a, b) =>
                {
                    Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    intent.SetData(Android.Net.Uri.Parse("market://details?id=com.ralvatia_ag_informatik.braletec"));
                    App.UserSettings.WriteProtocol("Android: Opening Play Store for update to new version.");
                    current.StartActivity(intent);
                });
            }
            else if (Message == App.GetString("Error_GooglePlayServiceNotInstalled"))
            {
                // This branch is chosen by comparing the message text with the localized Google
                // Play Services error, so it matches only when the caller passes exactly that
                // string.
                builder.SetPositiveButton("OK", (a, b) =>
                {
                    try
                    {
                        Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                        intent.SetData(Android.Net.Uri.Parse("market://details?id=com.google.android.gms"));
                        App.UserSettings.WriteProtocol("Android: Opening Play Store for Install Google Play Services.");
                        current.StartActivity(intent);
                    }
                    catch (Exception ex)
                    {
                        builder.SetMessage(ex.Message);
                        MessageType = (int)NotificationType.Error;
                    }
                });
            }
            else
            {
                builder.SetPositiveButton("OK", (a, b) => { });
                storeButton = false;
            }

            vibrator = (Vibrator)context.GetSystemService(Android.Content.Context.VibratorService);
            switch (MessageType)
            {
                case (int)NotificationType.Warning:
                    builder.SetIcon(Android.Resource.Drawable.StatSysWarning);
                    vibrator.Vibrate(1200);
                    PlaySound(context, "error.wav");
                    break;
                case (int)NotificationType.Error:
                    builder.SetIcon(Android.Resource.Drawable.StatNotifyError);
                    vibrator.Vibrate(1200);
                    PlaySound(context, "error.wav");
                    break;
                case (int)NotificationType.Information:
                    builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                    break;
            }
            // The native dialog, with the store buttons set above, is shown when it has them; else
            // the alert the user sees is the MAUI DisplayAlert below.
            App.UserSettings.WriteProtocol("Android: Notificating User: " + MessageCaption + ": " + Message + ", Type: " + MessageType + ", ShowMessage: " + ShowMessage);
            // With ShowMessage false the call only logs and, for warnings and errors, vibrates and
            // plays the sound; no dialog appears.
            if (ShowMessage)
            {
                // Dialogs must be made and shown on the UI thread. Notify returns before they close.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (storeButton)
                        builder.Create().Show();
                    else if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(MessageCaption, Message, "OK");
                    }
                });
            }
        }
        /// <summary>
        /// Plays a file from the app's assets through an asset file descriptor, whose offset and
        /// length select that file within the package.
        /// </summary>
        public void PlaySound(Android.Content.Context context, string file = "error.wav")
        {
            // A new player is created on every call and released when its sound ends or fails.
            MediaPlayer player = new MediaPlayer();

            try
            {
                AssetFileDescriptor fd = context.Assets.OpenFd(file);
                player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
                fd.Close();
                // Attached before Start so the player is released once playback ends.
                player.Completion += (s, e) => player.Release();
                player.Prepare();
                player.Start();
            }
            catch (IOException ex)
            {
                // A missing or unreadable asset lands here. The player never started, so it is
                // released directly.
                player.Release();
                App.UserSettings.WriteProtocol("Error playing sound: " + ex.Message);
            }
        }
        /// <summary>
        /// Vibrates for 1200 ms and plays reminder.mp3 from the assets; it always returns false.
        /// </summary>
        public bool Remind()
        {
            App.UserSettings.WriteProtocol("Android: Reminding.");
            vibrator = (Vibrator)context.GetSystemService(Android.Content.Context.VibratorService);
            vibrator.Vibrate(1200);
            PlaySound(context, "reminder.mp3");
            return false;
        }

        /// <summary>
        /// A short 500 ms vibration with no sound.
        /// </summary>
        public void Vibrate()
        {
            vibrator = (Vibrator)context.GetSystemService(Android.Content.Context.VibratorService);
            vibrator.Vibrate(500);
        }

        /// <summary>
        /// Uses the application context, so no activity is needed; the toast shows for the short
        /// duration.
        /// </summary>
        public void ShowToastMessage(string text)
        {
            Toast.MakeText(Android.App.Application.Context, text, ToastLength.Short).Show();
        }

        public void ShowNotification(string text)
        {
            
        }

        public void CancelNotification()
        {
            // Any exception, whether from MissionObject or the notification manager, is written to
            // the protocol and not rethrown.
            try
            {
                // Only clears the notification with the fixed alarm id (1337), and only while MissionObject
                // reports a pending alarm.
                if (MissionObject.Instance.MinutesUntilAlarm > 0)
                {
                    NotificationManager.FromContext(context).Cancel(Constants.NOTIFICATION_ALARM_ID);
                }
            }
            catch (System.Exception ex)
            {
                App.UserSettings.WriteProtocol("Android: CancelNotification Exception: " + ex.Message);
            }
        }

        public void SetRingtone()
        {
            // The picker hides the silent and default entries and starts with the default alarm
            // sound selected.
            var intent = new Android.Content.Intent(Android.Media.RingtoneManager.ActionRingtonePicker);
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneTitle, "Select ringtone for notifications:");
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneShowSilent, false);
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneShowDefault, false);
            intent.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneExistingUri, Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Alarm));
            // MainActivity.OnActivityResult handles request code 0 and saves the chosen ringtone's name.
            Android.App.Application.CurrentActivity.StartActivityForResult(intent, 0);
        }
    }
}

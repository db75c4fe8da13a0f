using Android.App;
using Android.Content;
using Android.Media;

namespace BraleTec.Droid
{
    /// <summary>
    /// The activity Android starts for the app. It also receives the result of the ringtone picker
    /// that NotificatorController.SetRingtone starts with request code 0.
    /// </summary>
    [Activity(MainLauncher = true)]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// A picked tone's title is saved as RingtoneName and the settings page is told to show it;
        /// a cancelled pick changes nothing.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == 0 && resultCode == Result.Ok)
            {
                var uri = (Android.Net.Uri)data.GetParcelableExtra(RingtoneManager.ExtraRingtonePickedUri);
                var ringtone = RingtoneManager.GetRingtone(this, uri);
                App.UserSettings.SetSettings("RingtoneName", ringtone.GetTitle(this));
                Parameters.Instance.RefreshRingtone = true;
            }
        }
    }
}

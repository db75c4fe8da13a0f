/*
 * Keeps at most one repeating timer: a new start stops the previous timer first, and a stop
 * discards it.
 */
namespace BraleTec
{
    /// <summary>
    /// Runs the tracking action every interval minutes on the app's dispatcher timer until stopped.
    /// </summary>
    public class GpsServiceLocator : IGpsServiceLocator
    {
        private IDispatcherTimer _timer;

        public bool StartGpsTracking(int interval, Func<Task> action)
        {
            StopGpsTracking();
            _timer = Application.Current.Dispatcher.CreateTimer();
            // interval is in minutes; with 5, the action runs every five minutes, and the first
            // run comes after one full interval, not at start.
            _timer.Interval = TimeSpan.FromMinutes(interval);
            // Errors from the action are logged, so they do not reach the dispatcher, and the
            // timer keeps ticking.
            _timer.Tick += async (_, _) =>
            {
                try
                {
                    await action();
                }
                catch (Exception ex) { App.Log($"GPS tracking failed: {ex.Message}"); }
            };
            _timer.Start();
            return true;
        }

        public bool StopGpsTracking()
        {
            // Returns false when no timer was running.
            if (_timer == null)
                return false;
            _timer.Stop();
            _timer = null;
            return true;
        }
    }
}

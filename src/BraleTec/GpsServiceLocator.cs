namespace BraleTec
{
    /// <summary>
    /// Runs the tracking action every interval minutes until stopped.
    /// </summary>
    public class GpsServiceLocator : IGpsServiceLocator
    {
        private CancellationTokenSource _cts;

        public bool StartGpsTracking(int interval, Func<Task> action)
        {
            StopGpsTracking();
            var cts = _cts = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                using var timer = new PeriodicTimer(TimeSpan.FromMinutes(interval));
                try
                {
                    while (await timer.WaitForNextTickAsync(cts.Token))
                        await action();
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { App.Log($"GPS tracking failed: {ex.Message}"); }
            });
            return true;
        }

        public bool StopGpsTracking()
        {
            if (_cts == null)
                return false;
            _cts.Cancel();
            _cts = null;
            return true;
        }
    }
}

/*
 * Reports whether the device has internet access and passes changes to one callback. Only
 * NetworkAccess.Internet counts as connected, so limited or local-only access reads as false.
 */
namespace BraleTec
{
    /// <summary>
    /// Device network state from MAUI Essentials' Connectivity.
    /// </summary>
    public class ConnectivityChecker : IConnectivityChecker
    {
        private Action<bool> _onChanged;

        public bool CheckInternetConnection() => Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

        public void StartListeningForConnectionChanges(Action<bool> onChanged)
        {
            // Unsubscribing first stops the handler from being attached twice, so each change
            // calls the callback once even after repeated starts.
            StopListeningForConnectionChanges();
            _onChanged = onChanged;
            Connectivity.Current.ConnectivityChanged += OnConnectivityChanged;
        }

        public void StopListeningForConnectionChanges() => Connectivity.Current.ConnectivityChanged -= OnConnectivityChanged;

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e) => _onChanged?.Invoke(e.NetworkAccess == NetworkAccess.Internet);
    }
}

/*
 * Abstracts network-presence checks: a synchronous query plus a subscription reporting each
 * connectivity change as a bool.
 */
using System;

namespace BraleTec
{
    public interface IConnectivityChecker
    {
        bool CheckInternetConnection();
        void StartListeningForConnectionChanges(Action<bool> onChanged);
        void StopListeningForConnectionChanges();
    }
}

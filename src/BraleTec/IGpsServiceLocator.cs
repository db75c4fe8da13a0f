/*
 * Start takes an interval and an async callback; both start and stop return a bool result.
 */
using System;
using System.Threading.Tasks;

namespace BraleTec
{
    public interface IGpsServiceLocator
    {
        bool StopGpsTracking();
        bool StartGpsTracking(int interval, Func<Task> action);
    }
}

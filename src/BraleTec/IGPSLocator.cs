/*
 * Contract for current position, GPS updates that start asynchronously but stop synchronously,
 * distance to a target and a health check.
 */
using System.Threading.Tasks;

namespace BraleTec
{
    public interface IGPSLocator
    {
        Task<GpsLookupResult> GetCurrentPosition();
        Task StartGPSUpdating();
        void StopGPSUpdating();
        Task<double> CalculateDistance(float TargetLAT, float TargetLONG);
        Task<bool> IsGpsWorking();
    }
}

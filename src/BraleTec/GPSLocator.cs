/*
 * Fetches one position and sorts it into a GPSResult code. CalculateDistance and IsGpsWorking
 * reuse that lookup, and the start and stop methods switch foreground location listening on and
 * off.
 */
namespace BraleTec
{
    /// <summary>
    /// Positions from MAUI Essentials' Geolocation, judged against the accepted age and Parameters.GPSMinAccuracy.
    /// </summary>
    public class GPSLocator : IGPSLocator
    {
        public async Task<GpsLookupResult> GetCurrentPosition()
        {
            // Error is the starting code and stays in place when an unexpected exception is only
            // logged.
            var result = new GpsLookupResult { ResultCode = GPSResult.ResultCode.Error };
            try
            {
                // Best accuracy, with a 30-second timeout for the lookup.
                var location = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(30)));
                // Stored before the checks, so callers get the location even when it is rejected.
                result.Location = location;
                // The checks run in order and the first match wins: no fix, or one older than
                // GPS_ACCEPTED_TIMESTAMP_S seconds; then an exact 0/0 position; then accuracy in
                // metres above GPSMinAccuracy. With GPSMinAccuracy 50, a fresh fix with accuracy
                // 80 gives AccuracyOutOfTolerance and one with 20 gives Success. A fix that
                // reports no accuracy passes, because comparing null gives false.
                if (location == null || (DateTimeOffset.Now - location.Timestamp).TotalSeconds > Constants.GPS_ACCEPTED_TIMESTAMP_S)
                    result.ResultCode = GPSResult.ResultCode.PositionNotReceived;
                else if (location.Latitude == 0 && location.Longitude == 0)
                    result.ResultCode = GPSResult.ResultCode.ZeroPosition;
                else if (location.Accuracy > Parameters.Instance.GPSMinAccuracy)
                    result.ResultCode = GPSResult.ResultCode.AccuracyOutOfTolerance;
                else
                    result.ResultCode = GPSResult.ResultCode.Success;
            }
            catch (FeatureNotEnabledException)
            {
                result.ResultCode = GPSResult.ResultCode.LocationDisabled;
            }
            catch (PermissionException)
            {
                result.ResultCode = GPSResult.ResultCode.LocationWhenInUseNotGranted;
            }
            catch (Exception ex)
            {
                App.Log($"GPSLocator.GetCurrentPosition failed: {ex.Message}");
            }
            // Also true for AccuracyOutOfTolerance, so an imprecise fix still counts as success;
            // read ResultCode to tell the two apart.
            result.Success = result.ResultCode is GPSResult.ResultCode.Success or GPSResult.ResultCode.AccuracyOutOfTolerance;
            return result;
        }

        public Task StartGPSUpdating() => Geolocation.Default.StartListeningForegroundAsync(new GeolocationListeningRequest(GeolocationAccuracy.Best));

        public void StopGPSUpdating() => Geolocation.Default.StopListeningForeground();

        /// <summary>
        /// Kilometres from the current position to the target.
        /// </summary>
        public async Task<double> CalculateDistance(float TargetLAT, float TargetLONG)
        {
            var current = await GetCurrentPosition();
            return current.Location.CalculateDistance(TargetLAT, TargetLONG, DistanceUnits.Kilometers);
        }

        /// <summary>
        /// True for Success or AccuracyOutOfTolerance, as set in GetCurrentPosition.
        /// </summary>
        public async Task<bool> IsGpsWorking() => (await GetCurrentPosition()).Success;
    }
}

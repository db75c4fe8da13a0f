/*
 * Data holders for location lookups. GPSResult carries a result code, longitude, latitude,
 * optional accuracy, desired accuracy, a refresh duration and the last update time.
 * GpsLookupResult pairs a success flag and a MAUI Location with the same result code type and an
 * update time.
 */
using Microsoft.Maui.Devices.Sensors;

namespace BraleTec
{
	public class GPSResult
    {
        public GPSResult()
        {

        }

        /// <summary>
        /// Stored as a byte with Success as 0, so an unset ResultCode reads as Success, while the
        /// Result property is explicitly set to Unknown.
        /// </summary>
        public enum ResultCode : byte
        {
            Success,
            Unknown,
            LocationDisabled,
            AccuracyOutOfTolerance,
            ZeroPosition,
            PositionNotReceived,
            LocationWhenInUseNotGranted,
            Error
        }

        public ResultCode Result
        {
            get;
            set;
        } = ResultCode.Unknown;



        private double _long = 0;
        public double LONG
        {
            get { return _long; }
            set { _long = value; }
        }


        private double _lat = 0;
        public double LAT
        {
            get { return _lat; }
            set { _lat = value; }
        }


        private double? _accuracy = 0;
        public double? Accuracy
        {
            get { return _accuracy; }
            set { _accuracy = value; }
        }


        private int _desiredaccuracy = 0;
        public int DesiredAccuracy
        {
            get { return _desiredaccuracy; }
            set { _desiredaccuracy = value; }
        }


        private int _gpsrefreshduration = 0;
        public int GPSRefreshDuration
        {
            get { return _gpsrefreshduration; }
            set { _gpsrefreshduration = value; }
        }


        private DateTime _lastgpsupdate = DateTime.MinValue;
        public DateTime LastGPSUpdate
        {
            get { return _lastgpsupdate; }
            set { _lastgpsupdate = value; }
        }
    }

    public class GpsLookupResult
    {
        public GpsLookupResult() { }

        public bool Success { get; set; }
        public Location Location { get; set; }

        public GPSResult.ResultCode ResultCode { get; set; }

        /// <summary>
        /// Stamped with local time when the object is built, not when Location is set.
        /// </summary>
        public DateTime LastUpdate { get; set; } = DateTime.Now;
    }
}

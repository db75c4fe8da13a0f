/*
 * Builds configured web-service clients and reads the device position, keeping shared app state in
 * the Parameters singleton up to date. GetServiceClient derives the endpoint address, security
 * mode and timeouts from the configured web-service URI and a timeout in seconds.
 * GetCurrentPosition and CheckGPS both query App.GPSLocator and record in Parameters.GPSWorking
 * whether positioning works. GetCurrentPosition also shows a loading text while it waits, and
 * turns every failure into a GPSResult with zero coordinates instead of throwing.
 */
using BraleTec.Services;
using System.ServiceModel;
using System;
using System.ServiceModel.Description;
using System.Xml;
using BraleTec;
using BraleTec.Resources;

namespace BraleTec
{
    public class ConnectionController : DefaultView
    {
        #region Properties

        /// <summary>
        /// Holds the timeout of the most recent GetServiceClient call; each call overwrites it
        /// before the binding is built.
        /// </summary>
        private TimeSpan _timeout;
        /// <summary>
        /// Parameters singleton, read for the GPS switch and written for the loading text and the
        /// GPSWorking flag.
        /// </summary>
        private readonly Parameters _params;

        #endregion Properties

        #region Constructors

        public ConnectionController(ErrorHandlerController econ, MessageHandlerController mcon)
            : base(econ, mcon)
        {
            _params = Parameters.Instance;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Create a client for the web service
        /// </summary>
        /// <returns></returns>
        public ServiceReference1.ServiceClient GetServiceClient(int webServiceTimeout = Constants.WEBSERVICE_TIMEOUT_SECONDS)
        {
            // Seconds are converted to the TimeSpan used for all four binding timeouts; for
            // example 90 gives 00:01:30.
            _timeout = new TimeSpan(0, 0, webServiceTimeout);
            var client = new ServiceReference1.ServiceClient();
            // The configured URI is joined directly with "Service.svc", so it must end with a
            // slash; a base ending in "/api/" yields ".../api/Service.svc".
            client.Endpoint.Address = new EndpointAddress(Parameters.Instance.WebServiceUri + "Service.svc");
            // Only a URI starting with "https" gets transport security; any other scheme, such as
            // "http", is sent without it.
            var mode = Parameters.Instance.WebServiceUri.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;

            // The two bindings are the same except that iOS also sets TransferMode.Streamed; in
            // both, the message sizes and reader quotas are raised far above their defaults so
            // large replies are accepted.
            if (OperatingSystem.IsIOS())
            {
                client.Endpoint.Binding = new BasicHttpBinding(mode)
                {
                    Name = "basicHttpBinding",
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,

                    SendTimeout = _timeout,
                    OpenTimeout = _timeout,
                    CloseTimeout = _timeout,
                    ReceiveTimeout = _timeout,
                    TransferMode = TransferMode.Streamed,
                    ReaderQuotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxDepth = 2000000,
                        MaxStringContentLength = Int32.MaxValue,
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = Int32.MaxValue,
                        MaxNameTableCharCount = Int32.MaxValue
                    }
                };
            }
            else
            {
                client.Endpoint.Binding = new BasicHttpBinding(mode)
                {
                    Name = "basicHttpBinding",
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,

                    SendTimeout = _timeout,
                    OpenTimeout = _timeout,
                    CloseTimeout = _timeout,
                    ReceiveTimeout = _timeout,
                    ReaderQuotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxDepth = 2000000,
                        MaxStringContentLength = Int32.MaxValue,
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = Int32.MaxValue,
                        MaxNameTableCharCount = Int32.MaxValue
                    }
                };
            }
            return client;
        }

        /// <summary>
        /// Get the current GPS-Position
        /// </summary>
        /// <returns>GPSResult</returns>
        protected async Task<GPSResult> GetCurrentPosition(int desiredAccuracy)
        {
            // The result code here is Success, not Error, so callers proceed as if positioning had
            // succeeded.
            if (!_params.GPSActive)
            {
                // Params.GPSActive = false. 
                // GPS-action is not executed. GPS desires no accuracy or data.
                return new GPSResult { LAT = 0, LONG = 0, Accuracy = 0, Result = GPSResult.ResultCode.Success };
            }

            // The loading text stays visible while the locator is awaited; the finally block
            // clears it on every path, including the returns inside the switch.
            _params.IsLoading = AppResource.Text_RetreivingPosition;

            try
            {
                var locationResult = await App.GPSLocator.GetCurrentPosition();

                switch (locationResult.ResultCode)
                {
                    // A fix outside the accuracy tolerance is still accepted: its coordinates are
                    // returned and its code is passed through unchanged, so the caller decides
                    // whether to use it.
                    case GPSResult.ResultCode.Success:
                    case GPSResult.ResultCode.AccuracyOutOfTolerance:
                        _params.GPSWorking = true;
                        return new GPSResult { Accuracy = locationResult.Location.Accuracy, LAT = locationResult.Location.Latitude, LONG = locationResult.Location.Longitude, Result = locationResult.ResultCode };
                    // All four of these codes reach the caller as Error with zero coordinates, and
                    // no message is shown to the user.
                    case GPSResult.ResultCode.Unknown:
                    case GPSResult.ResultCode.ZeroPosition:
                    case GPSResult.ResultCode.PositionNotReceived:
                    case GPSResult.ResultCode.Error:
                        _params.IsLoading = string.Empty;
                        _params.GPSWorking = false;
                        return new GPSResult { LAT = 0, LONG = 0, Accuracy = 0, Result = GPSResult.ResultCode.Error };

                    // Disabled location services and missing permission both notify the user and
                    // keep their own result code, so the caller can tell them apart from a plain
                    // Error.
                    case GPSResult.ResultCode.LocationDisabled:
                        _params.IsLoading = string.Empty;
                        _params.GPSWorking = false;
                        App.Notifier.Error("GPS", AppResource.Error_EnableLocationServices);
                        return new GPSResult { LAT = 0, LONG = 0, Accuracy = 0, Result = locationResult.ResultCode };

                    case GPSResult.ResultCode.LocationWhenInUseNotGranted:
                        _params.IsLoading = string.Empty;
                        _params.GPSWorking = false;
                        App.Notifier.Error("GPS", AppResource.Error_LocationPermissions);
                        return new GPSResult { LAT = 0, LONG = 0, Accuracy = 0, Result = GPSResult.ResultCode.LocationWhenInUseNotGranted };
                    default:
                        // An unlisted code throws here, but the catch below turns it into a logged
                        // and reported Error result, so callers never see this exception.
                        throw new ArgumentOutOfRangeException($"App.GPSLocator.GetCurrentPosition() returned {locationResult.ResultCode} which is not handled yet!");
                }
            }
            catch (Exception ex)
            {
                App.Log($"GetCurrentPosition failed: {ex}");
                // The exception is logged locally and also sent to the server before the user is
                // notified.
                await WebLogService.Instance.SendErrorToServer(ex, "GetCurrentPosition", "");
                App.Notifier.Error("GPS", AppResource.Error_GPSService);
                return new GPSResult { LAT = 0, LONG = 0, Accuracy = 0, Result = GPSResult.ResultCode.Error };
            }
            finally
            {
                _params.IsLoading = string.Empty;
            }
        }

        /// <summary>
        /// Check GPS is working
        /// </summary>
        /// <returns>true if GPS is working</returns>
        public async Task<bool> CheckGPS()
        {
            // GPSWorking is overwritten with the locator's answer on both paths, so it always
            // reflects the latest check.
            var result = await App.GPSLocator.IsGpsWorking();

            if (result)
            {
                _params.GPSWorking = true;
                return true;
            }
            else
            {
                _params.GPSWorking = false;
                return false;
            }
        }

        #endregion Methods
    }
}

/*
 * Holds app-wide state in the one shared Parameters.Instance. Properties that have an On…Changed
 * event raise it on every assignment, even when the value is unchanged, so subscribers see
 * repeats. The remaining properties are plain auto-properties with no notification.
 * ReloadParameters restores part of this state from the database.
 */
using ServiceReference1;

namespace BraleTec
{
    /// <summary>
    /// App-wide state shared by pages and controllers; each On…Changed event fires on every assignment.
    /// </summary>
    public partial class Parameters
    {
        /// <summary>
        /// Stored in UserParamsOfflineData as an int and cast back by ReloadParameters, so the
        /// member order fixes the stored numbers: Start 0, Ende 1, Speichern 2.
        /// </summary>
        public enum ActiveState { Start, Ende, Speichern }

        /// <summary>
        /// The shared instance, created once by static initialisation.
        /// </summary>
        public static Parameters Instance { get; } = new Parameters();
        public static string TestUri = "http://127.0.0.1:5080/";

        /// <summary>
        /// Handlers run synchronously inside the setter, on whichever thread assigns the property.
        /// </summary>
        public event Action<bool> OnActiveChanged, OnLoggedInChanged, OnAnalysesAllowedChanged, OnPendingJobsChanged,
            OnOfflineChanged, OnInternetChanged, OnGPSChanged, OnOpenBDEChanged, OnAbsenceUpdatedChanged, OnRefreshRingtoneChanged;
        public event Action<string> OnIsLoadingChanged, OnGPSDebugChanged, OnTrackingDebugChanged;
        public event Action<int> OnModeChanged;
        public event Action<ActiveState> OnBDEActiveChanged;

        private bool _active, _loggedIn, _analysesAllowed, _pendingJobs, _offline, _internetWorking, _gpsWorking, _isOpenBDE, _absenceUpdated, _refreshRingtone;
        /// <summary>
        /// _isLoading starts empty, and WaitHelper sets it to the loading text and back to empty.
        /// </summary>
        private string _isLoading = string.Empty, _gpsDebug, _trackingDebug;
        private int _mode;
        private ActiveState _bdeActive;
        /// <summary>
        /// Starts as an empty array, not null, so CurrentRole can always search it.
        /// </summary>
        private RoleV2[] _roles = new RoleV2[0];

        /// <summary>
        /// The field is set before the event fires, so handlers that read the property see the new
        /// value; with no equality check, assigning the same value fires the event again.
        /// </summary>
        public bool Active { get => _active; set { _active = value; OnActiveChanged?.Invoke(value); } }
        public bool LoggedIn { get => _loggedIn; set { _loggedIn = value; OnLoggedInChanged?.Invoke(value); } }
        public bool AnalysesAllowed { get => _analysesAllowed; set { _analysesAllowed = value; OnAnalysesAllowedChanged?.Invoke(value); } }
        public bool PendingJobs { get => _pendingJobs; set { _pendingJobs = value; OnPendingJobsChanged?.Invoke(value); } }
        public bool Offline { get => _offline; set { _offline = value; OnOfflineChanged?.Invoke(value); } }
        public bool InternetWorking { get => _internetWorking; set { _internetWorking = value; OnInternetChanged?.Invoke(value); } }
        public bool GPSWorking { get => _gpsWorking; set { _gpsWorking = value; OnGPSChanged?.Invoke(value); } }
        public bool IsOpenBDE { get => _isOpenBDE; set { _isOpenBDE = value; OnOpenBDEChanged?.Invoke(value); } }
        public bool AbsenceUpdated { get => _absenceUpdated; set { _absenceUpdated = value; OnAbsenceUpdatedChanged?.Invoke(value); } }
        public bool RefreshRingtone { get => _refreshRingtone; set { _refreshRingtone = value; OnRefreshRingtoneChanged?.Invoke(value); } }
        public string IsLoading { get => _isLoading; set { _isLoading = value; OnIsLoadingChanged?.Invoke(value); } }
        public string GPSDebug { get => _gpsDebug; set { _gpsDebug = value; OnGPSDebugChanged?.Invoke(value); } }
        public string TrackingDebug { get => _trackingDebug; set { _trackingDebug = value; OnTrackingDebugChanged?.Invoke(value); } }
        public int Mode { get => _mode; set { _mode = value; OnModeChanged?.Invoke(value); } }
        public ActiveState BDEActive { get => _bdeActive; set { _bdeActive = value; OnBDEActiveChanged?.Invoke(value); } }

        /// <summary>
        /// Assigning null stores an empty array, so Roles never returns null.
        /// </summary>
        public RoleV2[] Roles { get => _roles; set => _roles = value ?? new RoleV2[0]; }
        public int CurrentRoleId { get; set; }
        /// <summary>
        /// When no role matches CurrentRoleId, a new RoleV2 is created on each read instead of
        /// returning null.
        /// </summary>
        public RoleV2 CurrentRole => Roles.FirstOrDefault(r => r.ID == CurrentRoleId) ?? new RoleV2();
        public string CurrentRoleName { get; set; }

        /// <summary>
        /// The default service address. ReloadParameters keeps it when the saved row has none, and
        /// RestServiceHelper appends "api/" to it.
        /// </summary>
        public string WebServiceUri { get; set; } = "https://soap.timeservice.example/";
        public bool TestMode { get; set; }
        public bool DebugMode { get; set; }

        public bool IsSendingOffline { get; set; }
        public bool IsWSSending { get; set; }
        public bool NeedReLogin { get; set; }
        public bool IsTracking { get; set; }
        public bool GPSActive { get; set; }
        /// <summary>
        /// The largest accepted accuracy in metres for GPSLocator. It is 0 until set, and then any
        /// fix reporting an accuracy above 0 becomes AccuracyOutOfTolerance.
        /// </summary>
        public int GPSMinAccuracy { get; set; }
        public int TrackingIntervall { get; set; }
        public bool IsPZEIDOffline { get; set; }
        public bool IsBDEIDOffline { get; set; }
        /// <summary>
        /// These ids, their offline flags and the last-sent ids are written by
        /// SaveParamsOfflineData and restored by ReloadParameters.
        /// </summary>
        public int PZEID { get; set; }
        public int BDEID { get; set; }
        public int LastSendedPZEID { get; set; }
        public int LastSendedBDEID { get; set; }
        public int CurrentActionId { get; set; }
        public int OfflineRemarkID { get; set; }
        public bool UseStartCodeForEndCode { get; set; }

        public bool AdditionsAllowed { get; set; }
        public bool ScannerEnabled { get; set; }
        public bool AllowBdePlannedDropdown { get; set; }
        public bool BDEAllowed { get; set; }
        public bool BDETimeEditAllowed { get; set; }
        public bool ExpensesAllowed { get; set; }
        public bool ExpensesAllowedLoading { get; set; }
        public string Annotation { get; set; }
        public int MaxPictureCount { get; set; }

        /// <summary>
        /// Not saved; only the BDELast… pair below is saved and reloaded.
        /// </summary>
        public string BDEWorkCode { get; set; }
        public string BDECommissionNumber { get; set; }
        public string BDELastWorkCode { get; set; }
        public string BDELastCommissionNumber { get; set; }
        public bool IsBDEPageOpen { get; set; }
        public bool CheckPendingJobsRunning { get; set; }
        public bool SendingPicturesRunning { get; set; }

        /// <summary>
        /// Null until assigned, unlike the two lists below, which start empty.
        /// </summary>
        public Commission[] Commissions { get; set; }
        public Work[] Works { get; set; }
        public List<AbsenceReason> AbsenceReasons { get; set; } = new List<AbsenceReason>();
        public List<Evaluation> EvaluationList { get; set; } = new List<Evaluation>();
    }
}

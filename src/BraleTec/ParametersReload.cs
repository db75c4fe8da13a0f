/*
 * Copies the newest saved UserParamsOfflineData row back into the shared parameters, using its own
 * connection to the app database.
 */
using SQLite;
using BraleTec.Model;

namespace BraleTec
{
    public partial class Parameters
    {
        /// <summary>
        /// Restores the newest saved parameters; the setters raise their events again. Without a
        /// saved row nothing changes.
        /// </summary>
        public void ReloadParameters()
        {
            using var db = new SQLiteConnection(App.DeviceSystem.GetDBPath());
            // The highest Id is the latest save, because SaveParamsOfflineData always inserts a
            // new row.
            var row = db.Table<UserParamsOfflineData>().OrderByDescending(r => r.Id).FirstOrDefault();
            if (row == null) return;

            // A null saved address keeps the current value, whether that is the default or an
            // earlier setting.
            WebServiceUri = row.WebServiceUri ?? WebServiceUri;
            TestMode = row.TestMode;
            CurrentRoleId = row.CurrentRole;
            CurrentRoleName = row.CurrentRoleName;
            PZEID = row.PZEID;
            BDEID = row.BDEID;
            IsPZEIDOffline = row.IsPZEIDOffline;
            IsBDEIDOffline = row.IsBDEIDOffline;
            LastSendedPZEID = row.LastSendedPZEID;
            LastSendedBDEID = row.LastSendedBDEID;
            TrackingIntervall = row.Trackingintervall;
            GPSActive = row.GPSActive;
            GPSMinAccuracy = row.GPSMinAccuracy;
            ScannerEnabled = row.ScannerEnabled;
            AllowBdePlannedDropdown = row.BdePlannedDropdownEnabled;
            AdditionsAllowed = row.AdditionsAllowed;
            Annotation = row.Annotation;
            BDEAllowed = row.BDEAllowed;
            BDETimeEditAllowed = row.BDETimeEditAllowed;
            BDELastWorkCode = row.BDELastWorkCode;
            BDELastCommissionNumber = row.BDELastCommissionNumber;
            MaxPictureCount = row.MaxPictureCount;
            AnalysesAllowed = row.AnalysesAllowed;
            // The properties with events are set after the plain ones, so by the time their
            // handlers run, the values above are already restored; each event fires even when its
            // value is unchanged.
            Mode = row.Mode;
            IsOpenBDE = row.IsOpenBDE;
            // Cast from the stored int: 0 is Start, 1 is Ende and 2 is Speichern; any other number
            // gives an unnamed ActiveState value without an error.
            BDEActive = (ActiveState)row.BDEActive;
            // Set last, so OnActiveChanged handlers see every other restored value.
            Active = row.Active;
        }
    }
}

/*
 * sqlite-net row holding a user's parameters, from mode and permissions to GPS settings, the
 * current role, the login string and the web service address. Some flags are ints rather than
 * bools, such as BDEActive. Saved is nullable, so a row can have no save time.
 */
using SQLite;
using System;

namespace BraleTec.Model
{

    public class UserParamsOfflineData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public bool Active { get; set; }
        public int BDEActive { get; set; }
        public int Mode { get; set; }
        public bool AdditionsAllowed { get; set; }
        public bool AnalysesAllowed { get; set; }
        public int Trackingintervall { get; set; }
        public bool ScannerEnabled { get; set; }
        public bool BdePlannedDropdownEnabled { get; set; }
        public string Annotation { get; set; }
        public bool IsOpenBDE { get; set; }
        public bool BDEAllowed { get; set; }
        public bool BDETimeEditAllowed { get; set; }
        public string BDELastWorkCode { get; set; }
        public string BDELastCommissionNumber { get; set; }
        public int MaxPictureCount { get; set; }
        public int PZEID { get; set; }
        public int BDEID { get; set; }
        public bool IsPZEIDOffline { get; set; }
        public bool IsBDEIDOffline { get; set; }
        public bool GPSActive { get; set; }
        public int GPSMinAccuracy { get; set; }
        public DateTime? Saved { get; set; }
        /// <summary>
        /// LastSendedPZEID and LastSendedBDEID sit beside PZEID and BDEID, keeping the last sent id
        /// apart from the current one.
        /// </summary>
        public int LastSendedPZEID { get; set; }
        public int LastSendedBDEID { get; set; }
        public int CurrentRole { get; set; }
        public string CurrentRoleName { get; set; }
        public string LoginString { get; set; }
        public string WebServiceUri { get; set; }
        public bool TestMode { get; set; }
    }
}

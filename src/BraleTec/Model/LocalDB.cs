/*
 * Defines sqlite-net table rows for actions kept in the local database: come and go entries, their
 * BDE counterparts, remarks with their pictures, and expense and car requests. Each class maps to
 * its own table, and SQLite assigns its Id primary key when a row is inserted. The four come and
 * go classes share the same identity, time, location and work columns and differ only in a few
 * extra fields.
 */
using SQLite;
using System;

namespace BraleTec.Model
{
    /// <summary>
    /// A come entry; of the four come and go classes, only this one has MissionIdField.
    /// </summary>
    public class ComeOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int Action { get; set; }
		public string AppCodeField{ get; set; }
		public string CompanyNumberField{ get; set; }
		public string DeviceIDField{ get; set; }
		public string DeviceNameField{ get; set; }
		public string InitialsField{ get; set; }
		public string PasswordHashField{ get; set; }
		/// <summary>
		/// Nullable, so a row can have no activity time or time-zone offset.
		/// </summary>
		public DateTime? ActivityDateTimeField{ get; set; }
		public double? ActivityTimeZoneOffsetMinutesField{ get; set; }
		public string ClientnumberField{ get; set; }
		public string CommissionNumberField{ get; set; }
		/// <summary>
		/// Coordinates are stored as single-precision float, unlike the nullable double accuracy.
		/// </summary>
		public float GPSLatitudeField{ get; set; }
		public float GPSLongitudeField{ get; set; }
		public double? LocationAccuracyField{ get; set; }
		public string WorkCodeField{ get; set; }
		public string ZoneIDField{ get; set; }
		public int MissionIdField{ get; set; }
		public string _version { get; set; }
	}

	/// <summary>
	/// A go entry; it adds a tracking flag and an event remark to the shared columns.
	/// </summary>
	public class GoOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int Action { get; set; }
		public string AppCodeField { get; set; }
		public string CompanyNumberField { get; set; }
		public string DeviceIDField { get; set; }
		public string DeviceNameField { get; set; }
		public string InitialsField { get; set; }
		public string PasswordHashField { get; set; }
		public DateTime? ActivityDateTimeField { get; set; }
		public double? ActivityTimeZoneOffsetMinutesField { get; set; }
		public string ClientnumberField { get; set; }
		public string CommissionNumberField { get; set; }
		public float GPSLatitudeField { get; set; }
		public float GPSLongitudeField { get; set; }
		public double? LocationAccuracyField { get; set; }
		public string WorkCodeField { get; set; }
		public string ZoneIDField { get; set; }
		public bool _tracking { get; set; }
		public string _eventInfoRemark { get; set; }
        public string _version { get; set; }
	}

	/// <summary>
	/// The BDE come entry carries only the shared columns.
	/// </summary>
	public class ComeBDEOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int Action { get; set; }
		public string AppCodeField { get; set; }
		public string CompanyNumberField { get; set; }
		public string DeviceIDField { get; set; }
		public string DeviceNameField { get; set; }
		public string InitialsField { get; set; }
		public string PasswordHashField { get; set; }
		public DateTime? ActivityDateTimeField { get; set; }
		public double? ActivityTimeZoneOffsetMinutesField { get; set; }
		public string ClientnumberField { get; set; }
		public string CommissionNumberField { get; set; }
		public float GPSLatitudeField { get; set; }
		public float GPSLongitudeField { get; set; }
		public double? LocationAccuracyField { get; set; }
		public string WorkCodeField { get; set; }
		public string ZoneIDField { get; set; }
        public string _version { get; set; }
    }

	/// <summary>
	/// The BDE go entry adds only an event remark.
	/// </summary>
	public class GoBDEOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int Action { get; set; }
		public string AppCodeField { get; set; }
		public string CompanyNumberField { get; set; }
		public string DeviceIDField { get; set; }
		public string DeviceNameField { get; set; }
		public string InitialsField { get; set; }
		public string PasswordHashField { get; set; }
		public DateTime? ActivityDateTimeField { get; set; }
		public double? ActivityTimeZoneOffsetMinutesField { get; set; }
		public string ClientnumberField { get; set; }
		public string CommissionNumberField { get; set; }
		public float GPSLatitudeField { get; set; }
		public float GPSLongitudeField { get; set; }
		public double? LocationAccuracyField { get; set; }
		public string WorkCodeField { get; set; }
		public string ZoneIDField { get; set; }
		public string _eventInfoRemark { get; set; }
        public string _version { get; set; }
    }

	/// <summary>
	/// A remark row; _PZEID, _BDEID and their Offline counterparts link the remark to entries by
	/// id.
	/// </summary>
	public class RemarkOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int Action { get; set; }
		public string AppCodeField { get; set; }
		public string CompanyNumberField { get; set; }
		public string DeviceIDField { get; set; }
		public string DeviceNameField { get; set; }
		public string InitialsField { get; set; }
		public string PasswordHashField { get; set; }
		public string EventInfoRemark { get; set; }
		public int _PZEID { get; set; }
		public int _BDEID { get; set; }
		public int _OfflinePZEID { get; set; }
		public int _OfflineBDEID { get; set; }
        public string _version { get; set; }
    }

	/// <summary>
	/// A picture row; RemarkID ties it to a remark, and the picture itself is kept as a string.
	/// </summary>
	public class SendEventInfoPictureOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int RemarkID { get; set; }
		public string _eventInfoPicture { get; set; }
	}

	/// <summary>
	/// A generic request row made of Identifier, Name and an opaque Data string.
	/// </summary>
	public class ExpensesOfflineRequest
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string Identifier { get; set; }
		public string Name { get; set; }
		public string Data { get; set; }
	}
	/// <summary>
	/// Same columns as ExpensesOfflineRequest, but in a separate table.
	/// </summary>
	public class CarOfflineRequest
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string Identifier { get; set; }
		public string Name { get; set; }
		public string Data { get; set; }
	}
}

/*
 * Stores settings in Android's default shared preferences and keeps a text protocol. WriteProtocol
 * appends timestamped entries to Protocol.txt in the public Documents folder once Init has
 * obtained write permission. Before that, or after a write fails, entries go to the static
 * FallbackLog. GetProtocol reads the file if it exists and the fallback log otherwise.
 */
using Android.Content;
using Android.Preferences;
using Android.OS;
using Android.Content.PM;
using System.Text;
using System.IO;
using Microsoft.Maui.ApplicationModel;
using BraleTec;
using BraleTec.Services;

namespace BraleTec.Droid
{
    internal class UserSettingsController : IUserSettings
    {
		/// <summary>
		/// Static, so it is shared by all instances and lasts for the process. It holds entries
		/// that were not written to the file.
		/// </summary>
		public static StringBuilder FallbackLog = new StringBuilder();
        private readonly ISharedPreferences _preferences;
        private readonly ISharedPreferencesEditor _editor;
        private readonly Context _c;
        private readonly string _protocolFilePath;
        /// <summary>
        /// Set only from Init's write-permission result and cleared after a failed write, which
        /// sends later entries to FallbackLog.
        /// </summary>
        private bool _canLog = false;
        private bool _inited;

		public UserSettingsController(Context _Context)
		{
			_c = _Context;
			_preferences = PreferenceManager.GetDefaultSharedPreferences(_c);
			_editor = _preferences?.Edit(); // Null in case _preferences is null

			// Pfad der Protokolldatei im externen Dokumente-Verzeichnis
			var documentsPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments);
			_protocolFilePath = Path.Combine(documentsPath.AbsolutePath, "Protocol.txt");
		}

        public void Init()
        {
			if (_inited) return;
			// The permission prompts run on the UI thread. Init returns at once, and _inited is
			// set only after all three requests finish.
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				await PermissionsService.RequestStorageReadPermission();
				await PermissionsService.RequestCameraPermission();
				_canLog = await PermissionsService.RequestStorageWritePermission();
				_inited = true;
			});
		}

		public void SetSettings(string Key, string Value)
        {
            _editor?.PutString(Key, Value); // Safe call
            _editor?.Apply();              // Safe call
        }

 
		public string GetSettings(string Key)
        {
            return _preferences?.GetString(Key, string.Empty); // Safe call
        }

        public void ClearSettings()
        {
			_editor?.Clear();
			_editor?.Apply();
		}

        public string GetVersion()
        {
            return _c?.PackageManager?.GetPackageInfo(_c.PackageName, 0)?.VersionName ?? string.Empty;
        }

        public string GetVersionBuild()
        {
			var versionInfo = _c.PackageManager.GetPackageInfo(_c.PackageName, PackageInfoFlags.Activities);
			// Takes the third digit of the version code. For example, code 10234 with version name
			// 1.4 gives 1.4.2. A code shorter than three digits makes Substring throw.
			var buildVersion = versionInfo?.VersionCode.ToString().Substring(2, 1);
			return $"{GetVersion()}.{buildVersion}";
		}

		public void WriteProtocol(string Entry)
		{
			// Prepend the prefix to the entry
			Entry = $"[{System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")}, v{GetVersionBuild()}, m{Parameters.Instance.Mode.ToString()}, {BraleTec.App.UserSettings.GetSettings("CompanyNr")}@{BraleTec.App.UserSettings.GetSettings("Initials")}]:{Entry}{System.Environment.NewLine}";
			try
			{
				if (_canLog)
				{
					File.AppendAllText(_protocolFilePath, Entry);
				}
				else
				{
					FallbackLog.Append(Entry);
				}
			}
			catch
			{
				FallbackLog.Append(Entry);
				_canLog = false;
			}
		}

		public void WriteProtocol(System.Exception ex)
        {
            WriteProtocol($"Exception: {ex}");
		}

		public string GetProtocol()
		{
			try
			{
				// When the file exists, entries held only in FallbackLog are not part of the
				// result.
				return File.Exists(_protocolFilePath)
					? File.ReadAllText(_protocolFilePath)
					: FallbackLog.ToString();
			}
			catch
			{
				return FallbackLog.ToString(); // Fallback bei Fehlern
			}
		}

		public string GetProtocolFileName()
		{
			return _protocolFilePath;
		}

		public void ClearProtocol()
		{
			File.Delete(_protocolFilePath);
			FallbackLog.Clear(); // Fallback-Log ebenfalls löschen
		}
	}
}

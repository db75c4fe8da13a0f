/*
 * Checks that the four login settings exist, and fills defaults for GPS refresh duration, culture
 * and supported languages.
 */
using BraleTec;
using BraleTec.Resources;
using System.Globalization;
using System.Resources;

namespace BraleTec
{
	public class SettingsController
	{
		public static bool CheckSettings()
		{
			// Every check runs even after one fails, so defaults are still written when
			// credentials are missing.
			bool retval = true;

			// code...
			if (string.IsNullOrEmpty(App.UserSettings.GetSettings("AppCode")))
			{
				retval = false;
			}

			if (string.IsNullOrEmpty(App.UserSettings.GetSettings("CompanyNr")))
			{
				retval = false;
			}

			if (string.IsNullOrEmpty(App.UserSettings.GetSettings("Initials")))
			{
				retval = false;
			}

			if (string.IsNullOrEmpty(App.UserSettings.GetSettings("Password")))
			{
				retval = false;
			}

			if (string.IsNullOrEmpty(App.UserSettings.GetSettings("GPSRefreshDuration")))
			{
				App.UserSettings.SetSettings("GPSRefreshDuration", "15");
			}

			// language...
			if (string.IsNullOrEmpty(App.UserSettings.GetSettings("Culture")))
			{
				App.UserSettings.SetSettings("Culture", "EN");
				// The culture is applied only when it is defaulted here; a culture already stored
				// is not applied by this method.
				AppResource.Culture = new CultureInfo(App.UserSettings.GetSettings("Culture"));
			}

			if (string.IsNullOrEmpty(App.UserSettings.GetSettings("SupportedLanguages")))
			{
				App.UserSettings.SetSettings("SupportedLanguages", "EN,DE,IT,PT,FR,CS,SK,HR,SQ,SR,TR,ES");
			}

			// the result...
			return retval;
		}
	}
}

/*
 * Builds the app: merges the custom styles, sets the text culture from the saved "Culture" setting
 * (so App.UserSettings must already be set) and opens PZEPage inside a navigation page.
 */
using System.Globalization;
using BraleTec.Resources;

namespace BraleTec
{
    public partial class App
    {
        public App()
        {
            Resources.MergedDictionaries.Add(new Resources.Styles.Custom());
            AppResource.Culture = new CultureInfo(UserSettings.GetSettings("Culture"));
        }

        protected override Window CreateWindow(IActivationState activationState) => new Window(new NavigationPage(new PZEPage()));
    }
}

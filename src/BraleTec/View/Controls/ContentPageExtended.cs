namespace BraleTec.View.Controls
{
    /// <summary>
    /// A page whose navigation-bar back button can run CustomBackButtonAction instead of popping,
    /// where a platform sends that button past OnBackButtonPressed. MAUI sends both backs to
    /// OnBackButtonPressed, so the override stays off.
    /// </summary>
    public class ContentPageExtended : ContentPage
    {
        public bool EnableBackButtonOverride { get; set; }

        public Action CustomBackButtonAction { get; set; }
    }
}

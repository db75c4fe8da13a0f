using Microsoft.Maui.Controls.Xaml;

namespace BraleTec.Ressources
{
    /// <summary>
    /// Empty class declared alongside the TabActivityPeriod resource dictionary.
    /// </summary>
    public class TabActivityPeriod
    {
    }
}

using Microsoft.Maui.Controls.Xaml;

namespace BraleTec.Ressources
{
    /// <summary>
    /// Empty class declared alongside the 200 resource dictionary.
    /// </summary>
    public class _200
    {
    }
}

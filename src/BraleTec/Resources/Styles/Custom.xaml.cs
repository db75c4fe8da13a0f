/*
 * Code-behind for a MAUI resource dictionary that loads its markup on construction.
 */
using Microsoft.Maui.Controls;

namespace BraleTec.Resources.Styles
{
    public partial class Custom : ResourceDictionary
    {
        public Custom()
        {
            // Without this call, the dictionary stays empty.
            InitializeComponent();
        }
    }
}

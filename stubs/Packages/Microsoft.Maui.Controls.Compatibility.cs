// Stand-in for the Microsoft.Maui.Controls.Compatibility package: UseMauiCompatibility switches on the legacy
// layouts (RelativeLayout and the like) that Microsoft.Maui.Controls keeps behind its internal compatibility check.
using System.Reflection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Compatibility.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseMauiCompatibility(this MauiAppBuilder builder)
    {
        typeof(Application).Assembly.GetType("Microsoft.Maui.Controls.Hosting.CompatibilityCheck")!
            .GetMethod("UseCompatibility", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
        return builder;
    }
}

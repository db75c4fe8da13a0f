using BraleTec.Helpers;

namespace BraleTec.Services
{
    public static class ShareService
    {
        const int LastLines = 1000;

        /// <summary>
        /// Writes the protocol's last lines to a file and opens the share sheet for it.
        /// </summary>
        public static async Task ShareLogFileLastLines()
        {
            var lines = (App.UserSettings.GetProtocol() ?? string.Empty).Split(Environment.NewLine);
            var path = Path.Combine(FileSystem.Current.CacheDirectory, "Protocol_last.txt");
            await File.WriteAllLinesAsync(path, lines.Skip(Math.Max(0, lines.Length - LastLines)));
            await new FileHelper().ShareFile(path, "Protocol " + App.UserSettings.GetVersionBuild());
        }
    }
}

/*
 * Hands a file path and title to the platform share sheet through MAUI's Share API; any exception
 * from the request is written to the console and not passed back to the caller.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System;
using System.Threading.Tasks;

namespace BraleTec.Helpers
{
    public class FileHelper
    {
        public async Task ShareFile(string filePath, string title)
        {
            try
            {
                var request = new ShareFileRequest
                {
                    Title = title,
                    File = new ShareFile(filePath)
                };
                await Share.Default.RequestAsync(request);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error sharing file: " + ex.Message);
            }
        }
    }
}

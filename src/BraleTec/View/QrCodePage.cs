/*
 * Scans QR codes with the camera, between a label above and a label below. The first detection
 * stops the reader, stores the value in Data, sets BarcodeReadSuccess and hands the value to
 * ContinueWith. Detections that arrive after that are ignored. Both callbacks are optional: when
 * one is unset, nothing is called.
 */
using BraleTec.Resources;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace BraleTec.View
{
    /// <summary>
    /// Camera scanner: hands the first code it reads to ContinueWith; the back button calls
    /// BackButtonPressed.
    /// </summary>
    public class QrCodePage : ContentPage
    {
        readonly CameraBarcodeReaderView reader;

        public Action<string> ContinueWith { get; set; }
        public Action BackButtonPressed { get; set; }
        public bool BarcodeReadSuccess { get; private set; }
        public string Data { get; private set; }

        public QrCodePage()
        {
            BackgroundColor = Colors.Black;
            reader = new CameraBarcodeReaderView
            {
                Options = new BarcodeReaderOptions { Formats = BarcodeFormat.QrCode, AutoRotate = true },
                IsDetecting = true
            };
            reader.BarcodesDetected += Reader_BarcodesDetected;

            var grid = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) } };
            grid.Add(new Label { Text = AppResource.Text_ScannerTop, TextColor = Colors.White, HorizontalOptions = LayoutOptions.Center, Margin = 10 }, 0, 0);
            grid.Add(reader, 0, 1);
            grid.Add(new Label { Text = AppResource.Text_ScannerBottom, TextColor = Colors.White, HorizontalOptions = LayoutOptions.Center, Margin = 10 }, 0, 2);
            Content = grid;
        }

        private void Reader_BarcodesDetected(object sender, BarcodeDetectionEventArgs e)
        {
            var first = e.Results?.FirstOrDefault();
            // The flag stops a second callback from detections that were already under way before
            // IsDetecting was switched off.
            if (first == null || BarcodeReadSuccess)
                return;

            reader.IsDetecting = false;
            Data = first.Value;
            BarcodeReadSuccess = true;
            // The callback is invoked directly from the detection event, and this page does not
            // move it to another thread.
            ContinueWith?.Invoke(Data);
        }

        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed?.Invoke();
            // The callback runs first. The default handling then decides whether the back press is
            // consumed.
            return base.OnBackButtonPressed();
        }
    }
}

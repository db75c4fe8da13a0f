// Stand-in for the ZXing.Net.Maui(.Controls) package: a camera barcode reader view without a camera.
// The host shows the phone's camera a picture with CameraBarcodeReaderView.ShowPicture(file); every
// detecting view on a window decodes it with ZXing.Net and raises BarcodesDetected.
using Microsoft.Maui.Controls;
using SkiaSharp;
using ZXing.Net.Maui.Controls;

namespace ZXing.Net.Maui
{
    /// <summary>Same values as ZXing.BarcodeFormat.</summary>
    [Flags]
    public enum BarcodeFormat
    {
        Aztec = 1, Codabar = 2, Code39 = 4, Code93 = 8, Code128 = 16, DataMatrix = 32, Ean8 = 64, Ean13 = 128,
        Itf = 256, MaxiCode = 512, Pdf417 = 1024, QrCode = 2048, Rss14 = 4096, RssExpanded = 8192,
        UpcA = 16384, UpcE = 32768, UpcEanExtension = 65536
    }

    public class BarcodeReaderOptions
    {
        /// <summary>No format means all formats.</summary>
        public BarcodeFormat Formats { get; init; }
        public bool AutoRotate { get; init; }
        public bool TryHarder { get; init; }
        public bool TryInverted { get; init; }
        public bool Multiple { get; init; }
    }

    /// <summary>
    /// Only the value and format are kept, where the package's result also carries the corner
    /// points and raw bytes.
    /// </summary>
    public record BarcodeResult(string Value, BarcodeFormat Format);

    public class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs
    {
        public BarcodeResult[] Results { get; } = results;
    }

    static class PictureDecoder
    {
        public static BarcodeResult[] Decode(string file, BarcodeReaderOptions options)
        {
            using var decoded = SKBitmap.Decode(file) ?? throw new ArgumentException("Not a picture: " + file);
            using var bitmap = decoded.Copy(SKColorType.Bgra8888);
            var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
            reader.Options.TryHarder = options.TryHarder;
            reader.Options.TryInverted = options.TryInverted;
            if (options.Formats != 0)
                reader.Options.PossibleFormats = Enum.GetValues<ZXing.BarcodeFormat>()
                    .Where(f => ((int)options.Formats & (int)f) != 0).ToList();
            var results = options.Multiple ? reader.DecodeMultiple(source) : reader.Decode(source) is { } one ? [one] : null;
            return (results ?? []).Select(r => new BarcodeResult(r.Text, (BarcodeFormat)r.BarcodeFormat)).ToArray();
        }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        static readonly List<WeakReference<CameraBarcodeReaderView>> Views = [];

        public CameraBarcodeReaderView()
        {
            lock (Views) Views.Add(new WeakReference<CameraBarcodeReaderView>(this));
        }

        public BarcodeReaderOptions Options { get; set; } = new();
        public bool IsDetecting { get; set; } = true;
        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

        /// <summary>The camera of every detecting view on a window sees the picture; returns what was read.</summary>
        public static BarcodeResult[] ShowPicture(string file)
        {
            CameraBarcodeReaderView[] shown;
            lock (Views)
            {
                Views.RemoveAll(w => !w.TryGetTarget(out _));
                shown = Views.Select(w => w.TryGetTarget(out var v) ? v : null)
                    .Where(v => v is { IsDetecting: true, Window: not null }).ToArray();
            }
            Console.WriteLine($"[Camera] shown {Path.GetFileName(file)} ({shown.Length} reader(s))");
            var all = new List<BarcodeResult>();
            foreach (var view in shown)
            {
                var results = PictureDecoder.Decode(file, view.Options);
                foreach (var r in results) Console.WriteLine($"[Camera] read {r.Format}: {r.Value}");
                // The event is raised once per shown picture, on the thread calling ShowPicture,
                // where the package raises it for camera frames as they come in.
                if (results.Length > 0) view.BarcodesDetected?.Invoke(view, new BarcodeDetectionEventArgs(results));
                all.AddRange(results);
            }
            return all.ToArray();
        }
    }
}

/*
 * Image helpers built on SkiaSharp: resizing encoded image bytes to an exact size as PNG, opening
 * a file from the app data directory, and reading an image file's pixel size. ResizeImage does not
 * keep the aspect ratio itself, so callers pass a size already worked out, for example by
 * Dimensions.Resize.
 */
using SkiaSharp;
using System;
using System.IO;
using Microsoft.Maui.Storage;

namespace BraleTec
{
	public class ImageResizer : IImageResizer
    {
        public byte[] ResizeImage(byte[] imageData, Dimensions newDimensions)
        {
            return ResizeImage(imageData, newDimensions.Width, newDimensions.Height);
        }

        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // On Android the input bytes come back untouched, neither resized nor converted to
            // PNG.
            if (OperatingSystem.IsAndroid())
            {
                return imageData;
            }

            // Load the bitmap 
            using (var imgStream = new MemoryStream(imageData))
            using (var image = SkiaSharp.SKBitmap.Decode(imgStream))
            using (var resize = image.Resize(new SkiaSharp.SKImageInfo((int)width, (int)height), SkiaSharp.SKFilterQuality.High))
            {
                // A failed resize yields null; the float sizes were truncated by the int casts, so
                // 799.9 becomes 799.
                if (resize == null) return null;

                using (SKImage scaledImage = SKImage.FromBitmap(resize))
                using (MemoryStream ms = new MemoryStream())
                using (SKData encoded = scaledImage.Encode(SKEncodedImageFormat.Png, 100))
                {
                    encoded.SaveTo(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Looks only in the app data directory; the caller owns the returned stream and must
        /// dispose it.
        /// </summary>
        public Stream ReadStreamFromFile(string filename)
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, filename);
            if (File.Exists(path))
            {
                return File.OpenRead(path);
            }
            else
            {
                throw new FileNotFoundException($"The file '{filename}' was not found.");
            }
        }

        /// <summary>
        /// Takes a full path, unlike ReadStreamFromFile, and decodes the whole bitmap just to read
        /// its size.
        /// </summary>
        public Dimensions GetImageDimensions(string imagePath)
        {
            if (File.Exists(imagePath))
            {
                using (var stream = File.OpenRead(imagePath))
                using (var bitmap = SKBitmap.Decode(stream))
                {
                    return new Dimensions() { Width = bitmap.Width, Height = bitmap.Height };
                }
            }
            else
            {
                throw new FileNotFoundException($"The image at path '{imagePath}' was not found.");
            }
        }
    }
}

/*
 * Image helpers: resize raw bytes to a width and height or to a Dimensions value, open a file as a
 * stream, read an image's size.
 */
using System.IO;

namespace BraleTec
{
    public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
        Stream ReadStreamFromFile(string filename);
        Dimensions GetImageDimensions(string imagePath);
        byte[] ResizeImage(byte[] imageData, Dimensions newDimensions);
    }
}

using Microsoft.Maui.Graphics.Converters;
using BraleTec;

namespace BraleTec
{
    /// <summary>
    /// Reads image files through App.ImageResizer and scales them for upload or display.
    /// </summary>
    class ImageController
    {
        #region Fields

        MessageHandlerController MessageHandler;
        ErrorHandlerController ErrorHandler;
        #endregion Fields

        #region Constructors

        public ImageController(ErrorHandlerController econ, MessageHandlerController mcon)
        {
            MessageHandler = mcon;
            ErrorHandler = econ;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Load image file, convert it to byte[] and resize it to a maximum edge length of 1280 pixels
        /// </summary>
        /// <param name="mFile">Local file name of the image file</param>
        /// <returns>Resized byte[] of loaded image file</returns>
        public byte[] LoadResizedBytesArrayFromFile(string mFile)
        {
            // The original dimensions are scaled so the longer edge is at most 1280 pixels before
            // the image is resized.
            var dimensions = Dimensions.Resize(App.ImageResizer.GetImageDimensions(mFile), Constants.SEND_PICTURE_RESOLUTION);
            // If the resizer returns a null stream, the method returns null instead of image
            // bytes.
            using var stream = App.ImageResizer.ReadStreamFromFile(mFile);

            // convert to bytes and resize image		        
            return ResizeStreamToBytesArray(stream, dimensions);
        }

        /// <summary>
        /// Load, resize and convert image file to MAUI ImageSource object
        /// </summary>
        /// <param name="mediaFile">Local file name of the image file</param>
        /// <param name="sizex">Maximum width of resized image</param>
        /// <param name="sizey">Maximum height of resized image</param>
        /// <returns>Resized image as MAUI ImageSource</returns>
        /// 
        public ImageSource LoadResizedImageSourceFromFile(string mediaFile, int sizex = Constants.SEND_PICTURE_RESOLUTION_X, int sizey = Constants.SEND_PICTURE_RESOLUTION_Y)
        {
            // Unlike the byte version, the target is the given box, 1280 by 1280 by default, and
            // not computed from the image's own dimensions.
            using Stream stream = App.ImageResizer.ReadStreamFromFile(mediaFile);
            return ResizeStreamToImageSource(stream, new Dimensions() { Width = sizex, Height = sizey });
        }

        #region methods used internally only

        /// <summary>
        /// Resize image given as a stream to dimensions
        /// </summary>
        /// <param name="stream">Image as stream</param>
        /// <param name="dimensions">Size to resize image to</param>
        /// <returns>resized image as byte[]</returns>
        private byte[] ResizeStreamToBytesArray(Stream stream, Dimensions dimensions)
        {
            if (stream != null)
            {
                byte[] image;
                using (var memoryStream = new MemoryStream())
                {
                    // The whole image is copied into memory because the resizer works on a byte
                    // array.
                    stream.CopyTo(memoryStream);
                    image = memoryStream.ToArray();
                }
                return App.ImageResizer.ResizeImage(image, dimensions);
            }
            return null;
        }

        private ImageSource? ResizeStreamToImageSource (Stream stream, Dimensions dimensions)
        {
            if (stream != null)
            {
                byte[] image;
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    image = memoryStream.ToArray();
                }
                var resizedImage = App.ImageResizer.ResizeImage(image, dimensions);

                // The factory makes a new stream on each call, so the image source can be read
                // more than once.
                return ImageSource.FromStream(() => new MemoryStream(resizedImage));
            }
            return null;
        }

        #endregion methods used internally only

        #endregion Methods
    }
}

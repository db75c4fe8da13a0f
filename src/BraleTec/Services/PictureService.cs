namespace BraleTec.Services
{
    public static class PictureService
    {
        /// <summary>
        /// Takes a photo and gives the size it is to be sent at; not completed when the user
        /// cancels.
        /// </summary>
        public static async Task<(bool isCompleted, byte[] picture, Dimensions maxPixels)> TakePicture()
        {
            var photo = await MediaPicker.CapturePhotoAsync();
            if (photo == null)
                return (false, null, Dimensions.Empty);

            using var stream = await photo.OpenReadAsync();
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);

            var size = App.ImageResizer.GetImageDimensions(photo.FullPath);
            return (true, memory.ToArray(), Dimensions.Resize(size, Constants.SEND_PICTURE_RESOLUTION));
        }
    }
}

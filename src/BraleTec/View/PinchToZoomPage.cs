/*
 * Shows a picture from a byte array on black, fitted to the page, and scales it while the user
 * pinches.
 */
namespace BraleTec.View
{
    /// <summary>
    /// Shows a picture that pinching zooms.
    /// </summary>
    public class PinchToZoomPage : ContentPage
    {
        public PinchToZoomPage(byte[] picture)
        {
            var image = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromStream(() => new MemoryStream(picture)) };
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += (s, e) =>
            {
                // Each update multiplies the current scale by the gesture's step, kept between 1
                // and 8. At scale 2 a step of 1.5 gives 3; at scale 6 it gives 8.
                if (e.Status == GestureStatus.Running) image.Scale = Math.Clamp(image.Scale * e.Scale, 1, 8);
            };
            image.GestureRecognizers.Add(pinch);
            BackgroundColor = Colors.Black;
            Content = image;
        }
    }
}

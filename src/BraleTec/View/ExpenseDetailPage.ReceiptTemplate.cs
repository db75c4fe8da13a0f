/*
 * Builds the receipt item template, showing each item's Bytes as a tappable image through a
 * converter looked up by key.
 */
namespace BraleTec.View;

using BraleTec.View.Controls;
using BraleTec.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

public partial class ExpenseDetailPage : ContentPageExtended
{
    // Item template for a receipt: a small top spacer and the receipt picture, tappable
    private DataTemplate CreateReceiptTemplate()
    {
        // The factory runs once per item, so each item gets its own grid, image and tap
        // recognizer.
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var image = new Image { Aspect = Aspect.AspectFit };
            Grid.SetRow(image, 1);
            image.SetBinding(Image.SourceProperty,
                new Binding("Bytes", converter: FindConverter("ByteArrayToImageSourceConverter")));

            var tap = new TapGestureRecognizer();
            // The "." path binds the parameter to the item itself rather than to one of its
            // properties.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            tap.Tapped += ReceiptImage_OnTapped;
            image.GestureRecognizers.Add(tap);

            grid.Children.Add(image);
            return grid;
        });
    }

    private IValueConverter FindConverter(string key)
    {
        // Page resources are searched before application resources, so a page key of the same name
        // wins; a value of another type returns null rather than falling through.
        if (Resources.TryGetValue(key, out var value))
            return value as IValueConverter;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value as IValueConverter;

        return null;
    }
}

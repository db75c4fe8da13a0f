/*
 * Displays the stored protocol text on a plain black page. Toolbar items clear the protocol or
 * copy it to the clipboard. The label text is read from user settings when the page is built and
 * again each time it appears.
 */
using BraleTec;

namespace BraleTec
{
    public class ProtocolPage : DefaultView
    {
        Label lblProtocol;
        ToolbarItem ClearItem;

        ScrollView scrollViewProtocol;

        public ProtocolPage() : base(ErrorHandler, MessageHandler)
        {
            Title = "Protocol";

            BackgroundColor = Colors.Black;
            // Removing the inherited background image lets the black color show behind the text.
            BackgroundImageSource = null;

            lblProtocol = new Label
            {
                FontSize = 10,
                TextColor = FontColor,
                IsVisible = true,
                FontAttributes = FontAttributes.None,
                Text = App.UserSettings.GetProtocol()
            };

            ClearItem = new ToolbarItem { Text = "Clear", Command = new Command(ClearProtocol) };
            ToolbarItems.Add(ClearItem);

            ToolbarItems.Add(new ToolbarItem { Text = "Copy", Command = new Command(CopyProtocol) });

            scrollViewProtocol = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout 
                {
                    Children =
                    {
                        lblProtocol,
                    }
                }
            };


            Content = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Children =
                    {
                        scrollViewProtocol,
                    }
                }
            };
        }

        private async void CopyProtocol()
        {
            // The copy is taken from settings, not from the label, so it holds the current stored
            // protocol even if the label is older.
            await Clipboard.Default.SetTextAsync(App.UserSettings.GetProtocol());
        }

        private void ClearProtocol()
        {
            // The label is not updated here. Its text changes on the next OnAppearing.
            App.UserSettings.ClearProtocol();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lblProtocol.Text = App.UserSettings.GetProtocol();
        }
    }
}

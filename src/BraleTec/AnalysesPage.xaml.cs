/*
 * Shows the analyses for one evaluation as a header label above a WebView that fills the rest of
 * the page, fetching the data each time the page appears.
 */
using Microsoft.Maui.Layouts;
using BraleTec.Services;

namespace BraleTec;

public class AnalysesPage : DefaultView
{
    private readonly AnalysesController _anController;
    public Label Header;
    public WebView WebView;
    private readonly int _evaluationId;

    public AnalysesPage(int evaluationId) : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
    {
        Title = BraleTec.Resources.AppResource.Field_Analyses;
        _evaluationId = evaluationId;
        _anController = new AnalysesController(this);
        Header = new Label
        {
            FontAttributes = HeaderAttributes,
            FontSize = TextSize,
            TextColor = FontColor,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(10, 10, 0, 0)
        };
        Padding = 0;
        WebView = new WebView()
        {
            Margin = 5
        };
        // Row 0 is fixed at 40 units for the header; row 1 takes all the remaining height for the
        // WebView.
        Grid layout = new()
        {
            RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }

        };
        layout.Add(Header, 0, 0);
        layout.Add(WebView, 0, 1);
        Content = layout;
        this.ForceLayout();
    }



    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to the page fetches the analyses again.
        await _anController.GetAnalyses(_evaluationId);
    }
}

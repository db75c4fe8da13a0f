using BraleTec.Resources;

namespace BraleTec
{
    /// <summary>
    /// What the PZE and BDE pages share: the activity button image, the addition button and the
    /// evaluation menu.
    /// </summary>
    public class StartBDECommon : DefaultView
    {
        public StartBDECommon(ErrorHandlerController _ErrorHandler, MessageHandlerController _MessageHandler) : base(_ErrorHandler, _MessageHandler) { }

        /// <summary>
        /// State as a Parameters.ActiveState value: 0 start, 1 end, 2 save.
        /// </summary>
        public string GetActivityButtonString(int state)
        {
            return state switch { (int)Parameters.ActiveState.Ende => "end.png", (int)Parameters.ActiveState.Speichern => "save.png", _ => "start.png" };
        }

        public bool AdditionButtonVisible(string comment, List<string> pictures)
        {
            return !string.IsNullOrEmpty(comment) || (pictures != null && pictures.Count > 0);
        }

        /// <summary>
        /// Offers the user's evaluations by name and opens the chosen one.
        /// </summary>
        public async Task ShowEvaluationMenu()
        {
            var evaluations = Parameters.Instance.EvaluationList;
            string action = await DisplayActionSheet(AppResource.Field_Analyses, AppResource.Field_Cancel, null, evaluations.Select(e => e.Name).ToArray());

            var evaluation = evaluations.FirstOrDefault(e => e.Name == action);
            if (evaluation != null)
                await Navigation.PushAsync(new AnalysesPage(evaluation.ID), true);
        }
    }
}

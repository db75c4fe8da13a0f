/*
 * Shows alerts on the top-most page. That is the last modal page if there is one, otherwise the
 * current page of a root navigation page, otherwise the root page itself.
 */
using BraleTec.Resources;

namespace BraleTec.Services
{
    /// <summary>
    /// Alerts shown on the page currently on top.
    /// </summary>
    public static class PageDialogService
    {
        private static Page CurrentPage
        {
            get
            {
                var page = Application.Current.Windows[0].Page;
                return page.Navigation.ModalStack.LastOrDefault() ?? (page as NavigationPage)?.CurrentPage ?? page;
            }
        }

        public static Task ShowMessage(string text) => CurrentPage.DisplayAlertAsync(AppResource.AppName, text, AppResource.Field_OK);

        /// <summary>
        /// The task's result is true when Yes is chosen and false when No is chosen.
        /// </summary>
        public static Task<bool> ConfirmYesNoAsync(string text, string title = null) =>
            CurrentPage.DisplayAlertAsync(title, text, AppResource.Field_Yes, AppResource.Field_No);
    }
}

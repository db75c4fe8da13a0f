using BraleTec.Resources;

namespace BraleTec.Services
{
    public static class ExpenseCommon
    {
        /// <summary>
        /// Background and toolbar of an expense page: an offline warning while there is no
        /// internet, and the menu. Called again when the connectivity changes.
        /// </summary>
        public static void InitExpensePages(ContentPage page, Action showMenu)
        {
            page.BackgroundImageSource = "background.png";
            page.ToolbarItems.Clear();
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                page.ToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = "warning_internet",
                    Command = new Command(() => App.Notifier.Notify(AppResource.Field_Warning, AppResource.Message_ExpensesOffline, NotificationType.Information, true))
                });
            }
            page.ToolbarItems.Add(new ToolbarItem { IconImageSource = "menu.png", Command = new Command(showMenu) });
        }
    }
}

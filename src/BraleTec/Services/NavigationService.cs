namespace BraleTec.Services
{
    /// <summary>
    /// Navigation state shared by the expense pages, and the app's navigation stack.
    /// </summary>
    public static class NavigationService
    {
        /// <summary>
        /// Set when a page is left backwards; the page below reloads when it appears.
        /// </summary>
        public static bool GoingBack { get; set; }

        /// <summary>
        /// Set while the new-car page is open because the user had no car yet.
        /// </summary>
        public static bool AddFirstCar { get; set; }

        /// <summary>
        /// Set when a new car was saved.
        /// </summary>
        public static bool AddedNewCar { get; set; }

        private static INavigation Navigation => Application.Current.Windows[0].Page.Navigation;

        public static Task Push(Page page) => Navigation.PushAsync(page);

        public static Task GoBack()
        {
            GoingBack = true;
            return Navigation.PopAsync();
        }
    }
}

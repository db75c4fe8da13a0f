using BraleTec.Resources;

namespace BraleTec.Services
{
    /// <summary>
    /// Whole HTML pages for the next-mission web view.
    /// </summary>
    public static class HtmlMessageService
    {
        /// <summary>
        /// Puts the server's fragment where the template has {0}; Replace leaves any braces of
        /// style rules in the template alone.
        /// </summary>
        public static string CreateNextMissionHtml(string fragment)
        {
            var template = OperatingSystem.IsIOS() ? AppResource.Html_MessageTemplateiOS : AppResource.Html_MessageTemplate;
            return template.Replace("{0}", fragment);
        }

        public static string GetNoMissionsScheduledMessage()
        {
            return CreateNextMissionHtml(AppResource.Text_NoMission);
        }
    }
}

/*
 * Wraps the SOAP mission calls. Each method builds its request from the session's login and the
 * app version, awaits the client that the caller passes in, and returns one field of the response.
 * The methods keep no state of their own.
 */
using ServiceReference1;

namespace BraleTec.Services
{
    /// <summary>
    /// The mission calls of the SOAP service, made for the logged-in user.
    /// </summary>
    public static class MissionsService
    {
        /// <summary>
        /// Fills the controller with the user's missions, ordered by start, as MissionController's
        /// browsing expects.
        /// </summary>
        public static async Task InitMissionController(ServiceClient client, MissionController controller)
        {
            var e = await client.getMissionsAsync(new getMissionsRequest(SessionObject.Instance.WSLogin, App.UserSettings.GetVersion()));
            // A null mission array from the server becomes an empty list, so the controller never
            // gets null. OrderBy is a stable sort, so missions with the same start keep the
            // server's order.
            controller.UserMissions = (e._outMissions ?? Array.Empty<MissionInfo>()).OrderBy(m => m.Start).ToList();
        }

        public static async Task<string> GetNextMissionHtml(ServiceClient client, int id)
        {
            return (await client.getNextMissionHtmlByIdAsync(new getNextMissionHtmlByIdRequest(SessionObject.Instance.WSLogin, App.UserSettings.GetVersion(), id))).html;
        }

        public static async Task<string> GetCurrentMissionHtml(ServiceClient client, int id)
        {
            return (await client.getCurrentMissionHtmlByIdAsync(new getCurrentMissionHtmlByIdRequest(SessionObject.Instance.WSLogin, App.UserSettings.GetVersion(), id))).html;
        }

        public static async Task<MissionInfo> GetCurrentMission(ServiceClient client)
        {
            // No null check is made here, so whatever the response's _outMission holds reaches the
            // caller.
            return (await client.getCurrentUserMissionAsync(new getCurrentUserMissionRequest(SessionObject.Instance.WSLogin, App.UserSettings.GetVersion())))._outMission;
        }

        public static async Task<string> GetQrCodeNextMissionHtml(ServiceClient client)
        {
            return (await client.getQrCodeNextMissionHtmlByEmployeeAsync(new getQrCodeNextMissionHtmlByEmployeeRequest(SessionObject.Instance.WSLogin, App.UserSettings.GetVersion()))).html;
        }
    }
}

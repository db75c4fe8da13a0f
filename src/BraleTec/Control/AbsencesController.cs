using BraleTec;
using BraleTec.Helpers;
using ServiceReference1;

namespace BraleTec.Control
{
    internal class AbsencesController : ConnectionController
    {
        /// <summary>
        /// Wires this controller to the shared error and message handlers from
        /// EventHandledController.
        /// </summary>
        public AbsencesController() : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler) { }

        /// <summary>
        /// The user's absences in the period; empty when the call fails or the server answers with
        /// a code other than 0, which goes to ErrorCodeError.
        /// </summary>
        public async Task<List<Absence>> GetAbsences(Login login, DateTime dateFrom, DateTime dateTo)
        {
            var absences = new List<Absence>();
            await WcfCallHelper.SafeCallWcfService(nameof(GetAbsences), async () =>
            {
                var e = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).getAbsencesAsync(new getAbsencesRequest(login, dateFrom, dateTo, App.UserSettings.GetVersion()));
                if (e.getAbsencesResult != 0)
                    ErrorCodeError(e.getAbsencesResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
                else if (e._oAbsences != null)
                    absences.AddRange(e._oAbsences);
            }, EventHandledController.ErrorHandler.SendError);
            return absences;
        }
    }
}

using BraleTec;

namespace BraleTec.Control
{
    internal class AbsencesController : ConnectionController
    {
        /// <summary>
        /// Wires this controller to the shared error and message handlers from
        /// EventHandledController.
        /// </summary>
        public AbsencesController() : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler) { }
    }
}

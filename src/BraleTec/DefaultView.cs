/*
 * Serves as the shared base page that the other pages derive from. The constructor gives the page
 * a title, a background, an icon and padding, then creates its own error and message handlers and
 * subscribes to them. Errors and messages raised through these handlers clear the loading
 * indicator and reach the user as notifications, except that connection failures switch the app to
 * offline mode. ErrorCodeError decides per result code whether to notify, log or store a value,
 * and the static fields hold layout values that subclasses reuse.
 */
using BraleTec;
using BraleTec.Resources;

namespace BraleTec
{
    public class DefaultView : EventHandledController
    {

        private Parameters? Params;
        private MissionObject? Mission;


        public DefaultView(ErrorHandlerController _ErrorHandler, MessageHandlerController _MessageHandler) : base(_ErrorHandler, _MessageHandler)
        {
            Params = Parameters.Instance;
            Mission = MissionObject.Instance;

            // The page's handlers are new instances subscribed here, so SendError or a message
            // raised through them lands in the two handlers below.
            ErrorHandler = new ErrorHandlerController();
            ErrorHandler.OnError += ErrorHandler_OnError;

            MessageHandler = new MessageHandlerController();
            MessageHandler.OnMessage += MessageHandler_OnMessage;

            this.Title = AppResource.AppName;

            this.BackgroundImageSource = ImageSource.FromFile("background.png");
            this.IconImageSource = ImageSource.FromFile("icon.png");

            this.Padding = LayoutPadding;
        }


        private void ErrorHandler_OnError(object sender, Exception ex)
        {
            Params.IsLoading = string.Empty;

            // Only the inner exception is tested, so an endpoint-not-found or timeout that is not
            // wrapped in another exception goes to the notification branch instead of offline
            // mode.
            if (ex.InnerException is System.ServiceModel.EndpointNotFoundException || ex.InnerException is TimeoutException)
            {
                Params.InternetWorking = false;
                Params.Offline = true;
            }
            else
                App.Notifier.Notify(AppResource.Field_Error, ex.Message + "\n" + (ex.InnerException != null ? ex.InnerException.Message : ""), (int)NotificationType.Error, true, false);
        }

        private void MessageHandler_OnMessage(object sender, string msg)
        {
            Params.IsLoading = string.Empty;
            App.Notifier.Notify(AppResource.Field_Warning, msg, 0, true, false);
        }

        /// <summary>
        /// Result code 99 notifies with the last flag set to true. Code 24 only stores Message as
        /// the mission's GoTime and shows nothing. Any other code is written to the protocol, and
        /// it is also shown unless the code is 21, so 21 is logged silently.
        /// </summary>
        public void ErrorCodeError(int ResultCode, int MessageType, string MessageCaption, string Message)
        {

            if (ResultCode == 99)
                App.Notifier.Notify(MessageCaption, Message, MessageType, true, true);
            else if (ResultCode == 24)
            {
                Mission.GoTime = Message;
            }
            else
            {
                App.UserSettings.WriteProtocol(MessageCaption + ": " + Message);

                if (ResultCode != 21)
                    App.Notifier.Notify(MessageCaption, Message, MessageType, true, false);
            }

        }

        protected static double LayoutPadding = 5;
        protected static double SpacingLength = 40;
        protected static double HeaderSize = 35d;
        protected static FontAttributes HeaderAttributes = FontAttributes.Bold;
        protected static Color FontColor = Colors.White;
        protected static double TextSize = 18;
        protected static double LeftPadding = 11;
        protected static Color ImageButtonBackgroundColor = Colors.Black;
    }

}

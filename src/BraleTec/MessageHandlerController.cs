/*
 * Relays text messages to OnMessage subscribers: SendMessage raises the event through the
 * overridable MessageEvent, and with no subscriber the message is dropped.
 */
namespace BraleTec
{
    public class MessageHandlerController
    {
        #region Events

        public event MessageEventHandler OnMessage;

        #endregion Events

        #region Methods

        protected virtual void MessageEvent(string msg)
        {
            if (OnMessage != null)
                OnMessage(this, msg);
        }

        public void SendMessage (string msg)
        {
            MessageEvent(msg);
        }

        #endregion Methods
    }
}

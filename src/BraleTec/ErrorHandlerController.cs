/*
 * Passes exceptions given to SendError on to the OnError subscribers; when nothing is subscribed,
 * the exception is dropped.
 */
namespace BraleTec
{
    public class ErrorHandlerController
    {
        public event ErrorEventHandler OnError;

        protected virtual void ErrorEvent(Exception ex)
        {
            if (OnError != null)
                OnError(this, ex);
        }

        public void SendError(Exception ex)
        {
            ErrorEvent(ex);
        }
    }
}

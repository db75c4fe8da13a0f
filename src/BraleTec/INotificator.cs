/*
 * Notification service contract whose default methods route typed and shorthand calls into the
 * single integer-typed Notify that an implementer must supply.
 */
using Acr.UserDialogs;

namespace BraleTec
{
	public interface INotificator
	{
		void Notify(string MessageCaption, string Message, int MessageType, bool ShowMessage = true, bool NewVersionRequired = false);
		bool Remind();
		void Vibrate();
		void ShowToastMessage(string text);
		void ShowNotification(string text);
		void CancelNotification();
		void SetRingtone();

		// for easy use
		public void Notify(string MessageCaption, string Message, NotificationType MessageType, bool ShowMessage = true, bool NewVersionRequired = false)
		{
			// Default interface members like this are reachable only through an INotificator
			// reference, not through the implementing class.
			Notify(MessageCaption, Message, (int)MessageType, ShowMessage, NewVersionRequired);
		}

		/// <summary>
		/// Error, Info and Warning all show the message and never request a new version.
		/// </summary>
		public void Error(string MessageCaption, string Message)
		{
			Notify(MessageCaption, Message, NotificationType.Error, true, false);
		}

		public void Info(string MessageCaption, string Message)
		{
			Notify(MessageCaption, Message, NotificationType.Information, true, false);
		}

		public void Warning(string MessageCaption, string Message)
		{
			Notify(MessageCaption, Message, NotificationType.Warning, true, false);
		}
	}
}

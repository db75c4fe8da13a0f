/*
 * Shows toast messages through the shared Acr.UserDialogs instance, each visible for half a
 * second.
 */
using Acr.UserDialogs;
using BraleTec.Interface;

namespace BraleTec.Services
{
    public class ToastService : IToast
    {
        public void Show(string message)
        {
            UserDialogs.Instance.Toast(message, TimeSpan.FromSeconds(0.5));
        }
    }
}

/*
 * Contract for showing a short text message to the user.
 */
namespace BraleTec.Interface;

public interface IToast
{
    public void Show(string message);
}

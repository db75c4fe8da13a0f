/*
 * Stores error and message handlers in static fields shared by all derived pages; a null argument
 * leaves the stored handler unchanged.
 */
namespace BraleTec;

public class EventHandledController : ContentPage
{
    #region Properties

    protected static ErrorHandlerController ErrorHandler;
    protected static MessageHandlerController MessageHandler;

    #endregion Properties

    #region Constructors

    public EventHandledController(ErrorHandlerController econ, MessageHandlerController mcon)
    {
        if (econ != null)
        {
            ErrorHandler = econ;
        }
        if (mcon != null)
        {
            MessageHandler = mcon;
        }

    }

    #endregion Constructors
}

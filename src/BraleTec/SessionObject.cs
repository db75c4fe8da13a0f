using ServiceReference1;

namespace BraleTec
{
    /// <summary>
    /// The login of the running session, sent with every service call.
    /// </summary>
    public class SessionObject
    {
        public static SessionObject Instance { get; } = new SessionObject();

        public Login WSLogin { get; set; }
        public bool FirstStart { get; set; } = true;
        public int CurrentRole { get; set; }
    }
}

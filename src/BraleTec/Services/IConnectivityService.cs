namespace BraleTec.Services
{
    public interface IConnectivityService
    {
        /// <summary>
        /// Gibt True zurück, wenn der Nutzer und der Server online sind.
        /// </summary>
        bool HasInternet();
    }
}

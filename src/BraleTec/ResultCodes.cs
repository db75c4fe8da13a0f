namespace BraleTec
{
    public enum SoapResultCodes
    {
        E_RECONFIRM = 4
    }

    public static class ActionControllerResult
    {
        public const int Success = 0;
        public const int ReNeeded = 4;
        public const int SessionExpired = 22;
        public const int MissionNotAllowed = 23;
    }

    /// <summary>
    /// How the app was started; AuthenticationPage.StartMode takes these values from the app code.
    /// </summary>
    public enum CallingMode
    {
        Default = 0,
        Test = 1,
        Develop = 2,
        Test1 = 3,
        DirectLogin = 99
    }
}

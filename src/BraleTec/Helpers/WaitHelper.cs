using BraleTec.Resources;

namespace BraleTec.Helpers
{
    /// <summary>
    /// Shows the loading text (Parameters.IsLoading) while it lives.
    /// </summary>
    public sealed class WaitHelper : IDisposable
    {
        public WaitHelper() => Parameters.Instance.IsLoading = AppResource.Field_Loading;

        public void Dispose() => Parameters.Instance.IsLoading = string.Empty;
    }
}

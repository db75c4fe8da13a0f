/*
 * Abstracts where the local database file lives, returning its path as a string.
 */
namespace BraleTec.Services
{
    public interface ILocalPathService
    {
        string GetDbPath();
    }
}

/*
 * Adds None(), the negation of Any(): it returns true for an empty sequence.
 */
namespace BraleTec.Helpers
{
    public static class EnumerableExtensions
    {
        public static bool None<T>(this IEnumerable<T> source) => !source.Any();
    }
}

/*
 * Wraps a value in a one-element array; maps null strings to empty.
 */
namespace Daldevel.Utils
{
    public static class Extensions
    {
        public static T[] ToSingleArray<T>(this T value) => new[] { value };

        public static string NullToEmpty(this string value) => value ?? string.Empty;
    }
}

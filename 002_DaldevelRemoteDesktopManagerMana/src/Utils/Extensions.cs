namespace Daldevel.Utils
{
    public static class Extensions
    {
        public static T[] ToSingleArray<T>(this T value)
        {
            return new[] { value };
        }

        public static string NullToEmpty(this string value)
        {
            return value ?? string.Empty;
        }
    }
}

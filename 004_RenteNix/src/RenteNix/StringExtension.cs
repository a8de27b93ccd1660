namespace RenteNix
{
    public static class StringExtension
    {
        /// <summary>
        /// Returns the last length characters of source, or all of source when it is shorter.
        /// </summary>
        public static string GetLast(this string source, int length)
        {
            if (length >= source.Length)
                return source;
            return source.Substring(source.Length - length);
        }
    }
}

namespace ELVAZO.NetworkClient.Model
{
    public static class StringExtensions
    {
        /// <summary>
        /// Pads the string with blanks or cuts it to exactly the given length.
        /// </summary>
        public static string PadExactRight(this string value, int length)
        {
            return (value ?? string.Empty).PadRight(length).Substring(0, length);
        }
    }
}

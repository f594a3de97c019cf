namespace ELVAZO.NetworkClient
{
    public static class StringExtender
    {
        /// <summary>
        /// Füllt den Text rechts mit Leerzeichen auf oder schneidet ihn ab, so dass er genau
        /// <paramref name="length"/> Zeichen lang ist. Beispiel: "ab" mit 4 gibt "ab  ", "abcdef"
        /// mit 4 gibt "abcd".
        /// </summary>
        public static string PadExactRight(this string value, int length)
        {
            return value.Length > length ? value.Substring(0, length) : value.PadRight(length);
        }
    }
}

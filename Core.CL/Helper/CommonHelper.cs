namespace Core.CL.Helper
{
    public static class CommonHelper
    {
        /// <summary>
        /// Turns comma-separated ids such as "3,4" into a list; empty parts are skipped.
        /// </summary>
        public static List<long> ConvertDelimitedStringToList(string value)
        {
            return value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(long.Parse).ToList();
        }
    }
}

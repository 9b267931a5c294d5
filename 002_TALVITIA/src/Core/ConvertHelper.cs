namespace TALVITIA.Core
{
    public static class ConvertHelper
    {
        /// <summary>
        /// Null or text that is not a whole number gives 0.
        /// </summary>
        public static int ToInt(object o)
        {
            return o == null ? 0 : o.ToString().ToInt();
        }

        /// <summary>
        /// Null gives "".
        /// </summary>
        public static string ToString(object o)
        {
            return o == null ? "" : o.ToString();
        }
    }
}

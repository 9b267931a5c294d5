using System.Text.Json;
using System.Text.RegularExpressions;

namespace TALVITIA.Core
{
    public static class StringHelper
    {
        static JsonSerializerOptions serializerOptions;

        /// <summary>
        /// 11位手机号
        /// </summary>
        public static bool IsMobile(string s)
        {
            return s != null && Regex.IsMatch(s, @"^1\d{10}$");
        }

        /// <summary>
        /// The camelCase options of every request and reply, and of the saved login.
        /// </summary>
        public static JsonSerializerOptions GetJsonSerializerOptions()
        {
            if (serializerOptions == null)
            {
                serializerOptions = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    WriteIndented = true
                };
            }
            return serializerOptions;
        }

        /// <summary>
        /// The server answers "true" or "false".
        /// </summary>
        public static bool ToBool(this string s)
        {
            return s != null && s.Trim().Trim('"').ToLower() == "true";
        }

        /// <summary>
        /// Text that is not a whole number gives 0.
        /// </summary>
        public static int ToInt(this string s)
        {
            int.TryParse(s?.Trim().Trim('"'), out int value);
            return value;
        }
    }
}

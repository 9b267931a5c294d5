/*
 * Converts objects to and from JSON text with System.Text.Json, always using StringHelper's shared
 * camelCase, indented options. SerializeUrl also URL-encodes the text.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace TALVITIA.Core
{
    public static class JsonHelper
    {
        public static string Serialize<T>(this T obj)
        {
            return JsonSerializer.Serialize(obj, StringHelper.GetJsonSerializerOptions());
        }

        /// <summary>
        /// JSON for a Shell query value.
        /// </summary>
        public static string SerializeUrl(object obj)
        {
            return UrlEncoder.Default.Encode(Serialize(obj));
        }

        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, StringHelper.GetJsonSerializerOptions());
        }
    }
}

/*
 * Wraps the Plugin.Settings device store for string values: reads them with an empty-string
 * default, adds or overwrites them, and removes them by key.
 */
using Plugin.Settings;

namespace TALVITIA.Core
{
    /// <summary>
    /// 保存在设备上的键值
    /// </summary>
    public static class StoreHelper
    {
        /// <summary>
        /// A missing key gives "".
        /// </summary>
        public static string Get(string key)
        {
            return CrossSettings.Current.GetValueOrDefault(key, "");
        }

        public static void Set(string key, string value)
        {
            CrossSettings.Current.AddOrUpdateValue(key, value);
        }

        public static void Remove(string key)
        {
            CrossSettings.Current.Remove(key);
        }
    }
}

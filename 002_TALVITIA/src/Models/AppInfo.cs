/*
 * Carries application-wide settings as text fields plus two flags; with nullable annotations off,
 * any string here may be null without compiler warnings.
 */
#nullable disable

namespace TALVITIA.Models
{
    public partial class AppInfo
    {
        public string AppId { get; set; }
        public string AppTitle { get; set; }
        public string AppVersion { get; set; }
        public string AboutDesc1 { get; set; }
        public string AboutDesc2 { get; set; }
        public string Website { get; set; }
        public string Agreement { get; set; }
        public string Mission { get; set; }
        public string Slogan { get; set; }
        public string Copyright { get; set; }
        public string CompanyName { get; set; }
        public bool IsForceUpdate { get; set; }
        public string OpenScreenKey { get; set; }
        /// <summary>
        /// Kept beside OpenScreenKey so the current and the previous key can both be stored at
        /// once.
        /// </summary>
        public string OldOpenScreenKey { get; set; }
        public string OpenScreenImage { get; set; }
        public bool RegGiveYundou { get; set; }
    }
}

/*
 * Lists administrative areas as a text code, a name and a numeric level.
 */
#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 行政区表
    /// </summary>
    public partial class District
    {
        public string DistCode { get; set; }
        public string DistName { get; set; }
        public short DistLevel { get; set; }
    }
}

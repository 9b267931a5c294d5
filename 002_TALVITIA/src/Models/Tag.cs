/*
 * Tag or company-type entry that can sit under a parent through ParentId.
 */
#nullable disable

namespace TALVITIA.Models
{
    public partial class Tag
    {
        public int TagId { get; set; }
        /// <summary>
        /// 1 = 企业类型, 2 = 标签
        /// </summary>
        public int TagTypeId { get; set; }
        public int? ParentId { get; set; }
        public string TagName { get; set; }
    }
}

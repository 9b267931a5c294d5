/*
 * One saved search text of a user, kept as a single string.
 */
#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 用户的查询历史
    /// </summary>
    public partial class UserQueryKey
    {
        public string QueryKey { get; set; }
    }
}

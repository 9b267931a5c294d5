/*
 * Stores one blocked mobile number along with the time it was added and the user who sent it.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class BlackList
    {
        /// <summary>
        /// 禁用号码黑名单  （这里存放的电话，将被彻底禁用）
        /// </summary>
        public Guid BlackListId { get; set; }
        public string Mobile { get; set; }
        public DateTime AddTime { get; set; }
        public Guid SendUserId { get; set; }
        public Guid ResPersionId { get; set; }

        public virtual User SendUser { get; set; }
    }
}

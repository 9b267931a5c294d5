/*
 * Records one message between two users, keeping sender and receiver IDs, send time, a type text
 * and a read flag.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 移动端消息通知
    /// </summary>
    public partial class AppMessage
    {
        public Guid AppMessageId { get; set; }
        public Guid SendUserId { get; set; }
        public Guid ReceiveUserId { get; set; }
        public DateTime SendDate { get; set; }
        public string MsgType { get; set; }
        public string MessageText { get; set; }
        public bool IsRead { get; set; }

        /// <summary>
        /// Two references to the same User type, one per direction, so any user can appear as
        /// sender or receiver.
        /// </summary>
        public virtual User ReceiveUser { get; set; }
        public virtual User SendUser { get; set; }
    }
}

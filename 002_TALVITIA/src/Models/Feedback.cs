/*
 * Records one user's feedback on a menu function, with an optional image, reply text and date, and
 * flags for reply and deletion state.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 功能反馈
    /// </summary>
    public partial class Feedback
    {
        public Guid FeedbackId { get; set; }
        /// <summary>
        /// Nullable, so feedback may be stored with no user; UserName and Mobile are kept on the
        /// row as well.
        /// </summary>
        public Guid? UserId { get; set; }
        public string FuncId { get; set; }
        public DateTime FeedbackDate { get; set; }

        /// <summary>
        /// 反馈描述
        /// </summary>
        public string FeedbackInfo { get; set; }
        public string FeedbackStateImage { get; set; }

        /// <summary>
        /// 回复时间
        /// </summary>
        public DateTime? ReplyDate { get; set; }

        /// <summary>
        /// 回复说明
        /// </summary>
        public string ReplyDesc { get; set; }
        public bool IsReply { get; set; }

        /// <summary>
        /// 是否能删除，前提是未回复
        /// </summary>
        public bool IsCanDelete { get; set; }
        public string ImageFile { get; set; }
        public string UserName { get; set; }
        public string Mobile { get; set; }

        /// <summary>
        /// Links to the Func whose string key is stored in FuncId above.
        /// </summary>
        public virtual Func Func { get; set; }
        public virtual User User { get; set; }
    }
}

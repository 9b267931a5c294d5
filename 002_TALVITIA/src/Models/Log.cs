/*
 * Same fields as HistoryLog but with a Company reference added, so each entry can reach the
 * company it was logged under.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 功能使用日志
    /// </summary>
    public partial class Log
    {
        public Guid LogId { get; set; }
        public Guid? UserId { get; set; }
        public Guid? CompanyId { get; set; }
        public string FuncId { get; set; }
        public DateTime OpTime { get; set; }
        public string MobileOs { get; set; }
        public string OpContent { get; set; }
        public string ClientIp { get; set; }
        public string AppVersion { get; set; }
        /// <summary>
        /// Nullable, so an entry may have a start time and no end time.
        /// </summary>
        public DateTime? OutTime { get; set; }
        public string Mobile { get; set; }
        public string Source { get; set; }

        /// <summary>
        /// Three optional references, one for each of the user, company and function keys above.
        /// </summary>
        public virtual Company Company { get; set; }
        public virtual Func Func { get; set; }
        public virtual User User { get; set; }
    }
}

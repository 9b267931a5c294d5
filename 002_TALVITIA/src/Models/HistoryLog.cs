/*
 * Records one use of a function: who, which company and function, when, from what device, IP, app
 * version and source, plus an optional end time.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 功能使用日志
    /// </summary>
    public partial class HistoryLog
    {
        public Guid LogId { get; set; }
        public Guid? UserId { get; set; }
        /// <summary>
        /// Unlike UserId and FuncId, CompanyId has no matching reference property here.
        /// </summary>
        public Guid? CompanyId { get; set; }
        public string FuncId { get; set; }
        public DateTime OpTime { get; set; }
        public string MobileOs { get; set; }
        public string OpContent { get; set; }
        public string ClientIp { get; set; }
        public string AppVersion { get; set; }
        public DateTime? OutTime { get; set; }
        public string Mobile { get; set; }
        public string Source { get; set; }

        public virtual Func Func { get; set; }
        public virtual User User { get; set; }
    }
}

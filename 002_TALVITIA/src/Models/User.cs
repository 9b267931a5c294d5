/*
 * User account as shown in lists: names, contact fields, company, the app version and OS reported,
 * registration date, free SMS count, and whether it may be deleted.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class User
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Nickname { get; set; }
        public string Mobile { get; set; }
        public string MailBox { get; set; }
        public string WeChat { get; set; }
        public string CompanyName { get; set; }
        public string AppVersion { get; set; }
        public string MobileOs { get; set; }
        public DateTime RegDate { get; set; }
        public int FreeSmsCount { get; set; }
        public bool CanDelete { get; set; }
    }
}

/*
 * Login object sent to the login service and returned by it. Besides the session fields (token,
 * user and company ids, login flag) it carries the mobile number, device OS, app version, and the
 * verification code and password that were typed in. It also holds a command with its numeric
 * result and the message that goes with it.
 */
using System;

namespace TALVITIA.Models
{
    /// <summary>
    /// 登录信息：客户端和登录服务之间来回传递的口令对象，服务器的回复整体替换本地的登录信息
    /// </summary>
    public class LoginInfo
    {
        public string Token { get; set; }
        public Guid UserID { get; set; }
        public Guid CompanyID { get; set; }
        public bool IsLogin { get; set; }
        public string Mobile { get; set; }
        public string MobileOS { get; set; }
        public string AppVersion { get; set; }
        public string VerifCode { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// 客户端送过来的接口调用口令
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// 客户端需要的接口返回值
        /// </summary>
        public int CommandResult { get; set; }

        /// <summary>
        /// 客户端需要的返回值文本解释
        /// </summary>
        public string CommandResultMessage { get; set; }
    }
}

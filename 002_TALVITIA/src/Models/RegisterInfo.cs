namespace TALVITIA.Models
{
    /// <summary>
    /// 用户注册信息表
    /// </summary>
    public class RegisterInfo
    {
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 公司类型
        /// </summary>
        public int CompanyType { get; set; }

        /// <summary>
        /// 省份
        /// </summary>
        public string Province { get; set; }

        /// <summary>
        /// 市
        /// </summary>
        public string LikeCitys { get; set; }

        /// <summary>
        /// LikeComTypes, like LikeCitys, holds the user's preferred values as a single string.
        /// </summary>
        public string LikeComTypes { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        public string WeChat { get; set; }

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

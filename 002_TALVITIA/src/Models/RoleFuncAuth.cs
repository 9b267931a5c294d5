/*
 * Grants one function to one role, joining their string keys under its own Guid ID.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 功能-角色关系表
    /// </summary>
    public partial class RoleFuncAuth
    {
        public Guid RoleFuncAuthId { get; set; }
        public string RoleId { get; set; }
        public string FuncId { get; set; }

        public virtual Func Func { get; set; }
        public virtual Role Role { get; set; }
    }
}

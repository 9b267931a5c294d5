/*
 * Defines a role by string ID and name, with collections of its function grants and user
 * assignments.
 */
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 功能角色表
    /// </summary>
    public partial class Role
    {
        public Role()
        {
            // Both start empty rather than null.
            RoleFuncAuths = new HashSet<RoleFuncAuth>();
            UserRoles = new HashSet<UserRole>();
        }

        public string RoleId { get; set; }
        public string RoleName { get; set; }

        public virtual ICollection<RoleFuncAuth> RoleFuncAuths { get; set; }
        public virtual ICollection<UserRole> UserRoles { get; set; }
    }
}

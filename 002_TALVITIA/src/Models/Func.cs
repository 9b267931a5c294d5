/*
 * Describes one menu entry keyed by a string code, with name, icon, page address, visibility and
 * task count. Feedback, history logs, logs, role grants and sales stages all refer to it, and the
 * five collections expose those entries.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 菜单表
    /// </summary>
    public partial class Func
    {
        public Func()
        {
            // Every collection starts empty, so a new menu entry can take children without null
            // checks.
            Feedbacks = new HashSet<Feedback>();
            HistoryLogs = new HashSet<HistoryLog>();
            Logs = new HashSet<Log>();
            RoleFuncAuths = new HashSet<RoleFuncAuth>();
            SalesStages = new HashSet<SalesStage>();
        }

        /// <summary>
        /// 菜单编码
        /// </summary>
        public string FuncId { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        public string FuncName { get; set; }

        /// <summary>
        /// 菜单图标路径
        /// </summary>
        public string FuncIcon { get; set; }

        /// <summary>
        /// 是否操作型菜单
        /// </summary>
        public bool IsAction { get; set; }

        /// <summary>
        /// 下级菜单编码
        /// </summary>
        public string SubSys { get; set; }

        /// <summary>
        /// 对应的页面地址
        /// </summary>
        public string PageUrl { get; set; }

        /// <summary>
        /// 任务数量
        /// </summary>
        public int? TaskCount { get; set; }

        /// <summary>
        /// 是否可见
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Virtual so a derived type can override them; each holds the entries whose FuncId refers
        /// back to this menu item.
        /// </summary>
        public virtual ICollection<Feedback> Feedbacks { get; set; }
        public virtual ICollection<HistoryLog> HistoryLogs { get; set; }
        public virtual ICollection<Log> Logs { get; set; }
        public virtual ICollection<RoleFuncAuth> RoleFuncAuths { get; set; }
        public virtual ICollection<SalesStage> SalesStages { get; set; }
    }
}

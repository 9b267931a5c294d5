/*
 * Contracts the shared code relies on: a generic async item store with create, update, delete by
 * Guid and listing with an optional forced refresh, plus platform services for update download and
 * install, screen pixel size and closing the app.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TALVITIA.Core
{
    public interface IDataStore<T>
    {
        Task<bool> CreateAsync(T item);
        Task<bool> UpdateAsync(T item);
        Task<bool> DeleteAsync(Guid id);
        Task<IEnumerable<T>> GetListAsync(bool forceRefresh = false);
    }

    /// <summary>
    /// 安卓下载并安装新版本
    /// </summary>
    public interface IAndroidUpdateHelper
    {
        string GetDownloadDirectory();
        void Install();
    }

    /// <summary>
    /// 屏幕的像素宽高
    /// </summary>
    public interface IDisplayMetricsHelper
    {
        int GetWidth();
        int GetHeight();
    }

    public interface INativeHelper
    {
        void CloseApp();
    }
}

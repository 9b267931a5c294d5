// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: only the members TALVITIA calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>Raised after a popup has left the stack.</summary>
        event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>The open popups, the bottom first and the one on top last.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        /// <summary>Closes the top popup.</summary>
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly IPopupNavigation instance = new MemoryPopupNavigation();

        public static IPopupNavigation Instance
        {
            get { return instance; }
        }
    }

    /// <summary>
    /// Keeps the popup stack in memory. A pushed popup gets the application as its parent (so it
    /// finds the app's resources), is marked platform-enabled (so its alerts reach the host through
    /// MessagingCenter) and gets the page lifecycle a platform would send: appearing when pushed,
    /// disappearing when popped. Work is done on the UI thread.
    /// </summary>
    class MemoryPopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToArray();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            return OnUiThread(async () =>
            {
                lock (stack)
                {
                    if (stack.Contains(page))
                    {
                        throw new InvalidOperationException("The popup has been pushed already.");
                    }
                }
                View content = page.Content;
                if (animate && page.Animation != null && content != null)
                {
                    page.Animation.Preparing(content, page);
                }
                if (page.Parent == null)
                {
                    page.Parent = Application.Current;
                }
                // Now on screen, as a renderer would mark it: Forms holds a page's alerts back
                // until then.
                page.IsPlatformEnabled = true;
                lock (stack)
                {
                    stack.Add(page);
                }
                ((IPageController)page).SendAppearing();
                if (animate && page.Animation != null && content != null)
                {
                    await page.Animation.Appearing(content, page);
                }
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnUiThread(async () =>
            {
                PopupPage page;
                lock (stack)
                {
                    if (stack.Count == 0)
                    {
                        throw new InvalidOperationException("There is no popup to close.");
                    }
                    page = stack[stack.Count - 1];
                }
                View content = page.Content;
                if (animate && page.Animation != null && content != null)
                {
                    await page.Animation.Disappearing(content, page);
                }
                lock (stack)
                {
                    // Another pop may have closed it while this one was animating.
                    if (!stack.Remove(page))
                    {
                        return;
                    }
                }
                ((IPageController)page).SendDisappearing();
                if (page.Parent == Application.Current)
                {
                    page.Parent = null;
                }
                Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            });
        }

        /// <summary>
        /// Runs the work on the UI thread, as a platform would. Without a platform (no
        /// Forms.Init) there is no other thread to go to, so the work runs where it is.
        /// </summary>
        static Task OnUiThread(Func<Task> work)
        {
            bool invokeRequired;
            try
            {
                invokeRequired = Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                invokeRequired = false;
            }
            if (!invokeRequired)
            {
                return work();
            }
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await work();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }
}

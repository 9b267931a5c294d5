// Stand-in for the Android device and the Xamarin.Forms Android platform: the UI thread, the
// platform services Forms asks for, and the device services the Android head registers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TALVITIA.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALVITIA.StandIn.Host
{
    /// <summary>
    /// The one UI thread: a queue of posted work and Device.StartTimer timers, run in order on a
    /// thread whose SynchronizationContext is this loop, so every await in app code comes back here.
    /// </summary>
    sealed class UiLoop : SynchronizationContext
    {
        sealed class Timer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<Timer> timers = new List<Timer>();
        readonly Thread thread;
        bool busy, stopped;
        DateTime lastWork = DateTime.UtcNow;

        /// <summary>Exceptions that escaped app code on the UI thread (a phone would crash).</summary>
        public readonly List<Exception> Errors = new List<Exception>();

        public UiLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return true; });

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                // Work for a stopped device (the app of an earlier start) is dropped.
                if (!stopped)
                {
                    queue.Enqueue(action);
                }
                Monitor.PulseAll(gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsUiThread)
            {
                return func();
            }
            if (stopped)
            {
                throw new ObjectDisposedException("the stand-in device has stopped");
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Nothing queued, nothing running, no timer due, and no work for the quiet time before.
        /// Timers that are not yet due do not count.
        /// </summary>
        public bool IsIdle(TimeSpan quiet)
        {
            lock (gate)
            {
                DateTime now = DateTime.UtcNow;
                return queue.Count == 0 && !busy && now - lastWork >= quiet && !timers.Any(t => t.Due <= now);
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work = null;
                lock (gate)
                {
                    while (work == null)
                    {
                        if (stopped)
                        {
                            return;
                        }
                        DateTime now = DateTime.UtcNow;
                        Timer timer = timers.OrderBy(t => t.Due).FirstOrDefault();
                        if (queue.Count > 0)
                        {
                            work = queue.Dequeue();
                        }
                        else if (timer != null && timer.Due <= now)
                        {
                            timers.Remove(timer);
                            work = () => Tick(timer);
                        }
                        else
                        {
                            Monitor.Wait(gate, timer == null ? Timeout.InfiniteTimeSpan : timer.Due - now);
                        }
                    }
                    busy = true;
                }
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Errors.Add(ex);
                    Console.Error.WriteLine(ex);
                }
                lock (gate)
                {
                    busy = false;
                    lastWork = DateTime.UtcNow;
                }
            }
        }

        void Tick(Timer timer)
        {
            // As on Android, a timer that returns true runs again one interval after this tick.
            if (timer.Callback())
            {
                StartTimer(timer.Interval, timer.Callback);
            }
        }
    }

    /// <summary>Counts the app's HTTP requests in flight (HttpClient's activities).</summary>
    /// <summary>
    /// HTTP requests in flight, from HttpClient's own telemetry: RequestStop comes once the response
    /// body is read, just before the awaiting app code resumes.
    /// </summary>
    sealed class HttpWatch : EventListener
    {
        static int inFlight;
        static HttpWatch listener;
        static DateTime lastChange = DateTime.UtcNow;

        public static void Start()
        {
            listener ??= new HttpWatch();
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
            {
                EnableEvents(source, EventLevel.Informational);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart" || e.EventName == "RequestStop")
            {
                Interlocked.Add(ref inFlight, e.EventName == "RequestStart" ? 1 : -1);
                lastChange = DateTime.UtcNow;
            }
        }

        public static bool IsIdle(TimeSpan quiet) => Volatile.Read(ref inFlight) <= 0 && DateTime.UtcNow - lastChange >= quiet;
    }

    /// <summary>What Forms asks of a platform: the UI thread, timers, named sizes; no native views.</summary>
    sealed class Platform : IPlatformServices
    {
        readonly UiLoop ui;

        public Platform(UiLoop ui)
        {
            this.ui = ui;
        }

        public bool IsInvokeRequired => !ui.IsUiThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.Enqueue(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => ui.StartTimer(interval, callback);

        public Ticker CreateTicker() => new NoTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        // No native views: nothing is measured, and images are not loaded.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult(Stream.Null);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => NativeHelper.Close();
    }

    /// <summary>No frame clock: animations jump to their end.</summary>
    sealed class NoTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The Android head's NativeHelper: closing the app ends the host.</summary>
    sealed class NativeHelper : INativeHelper
    {
        public static event Action Closed;

        public static void Close() => Closed?.Invoke();

        public void CloseApp() => Close();
    }

    /// <summary>The stand-in screen: 1080 x 2340 px.</summary>
    sealed class DisplayMetrics : IDisplayMetricsHelper
    {
        public int GetWidth() => 1080;

        public int GetHeight() => 2340;
    }
}

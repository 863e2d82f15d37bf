// Stand-in for the phone platform that loads the app (there is no Android or iOS here): the
// Xamarin.Forms platform services with one main thread that runs queued work, timers and the
// app's async continuations, claiming to be an Android phone, and the app's storage in a folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn.Phone
{
    /// <summary>
    /// The phone's main thread: work posted to it runs in order, and awaits on it come back to it.
    /// </summary>
    public class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> p_queue = new BlockingCollection<Action>();
        private readonly Thread p_thread;

        /// <summary>Called with each exception the app leaves unhandled on the main thread.</summary>
        public Action<Exception> UnhandledException { get; set; } = ex => Console.WriteLine("Unhandled: " + ex);

        /// <summary>Called when the queue has run dry.</summary>
        public Action Idle { get; set; }

        /// <summary>The phone's language setting, which work on the main thread runs in.</summary>
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        public MainThread()
        {
            p_thread = new Thread(Run) { IsBackground = true, Name = "Phone main thread" };
            p_thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == p_thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!p_queue.IsAddingCompleted)
                p_queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            InvokeAsync(() => d(state)).Wait();
        }

        public void BeginInvoke(Action action)
        {
            Post(_ => action(), null);
        }

        public Task InvokeAsync(Action action)
        {
            return InvokeAsync(() => { action(); return Task.CompletedTask; });
        }

        public Task InvokeAsync(Func<Task> action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvoke(async () =>
            {
                try
                {
                    await action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        public void Stop()
        {
            p_queue.CompleteAdding();
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            while (!p_queue.IsCompleted)
            {
                if (!p_queue.TryTake(out var action, 50))
                {
                    continue;
                }
                try
                {
                    CultureInfo.CurrentCulture = Culture;
                    action();
                }
                catch (Exception ex)
                {
                    UnhandledException?.Invoke(ex);
                }
                if (p_queue.Count == 0)
                    Idle?.Invoke();
            }
        }
    }

    /// <summary>
    /// Xamarin.Forms' platform services for the phone: Android, a phone idiom, named font sizes of
    /// a phone, timers and work on the main thread.
    /// </summary>
    public class PhonePlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly MainThread p_mainThread;
        private readonly PhoneStorage p_storage;

        public PhonePlatformServices(MainThread mainThread, string storageFolder)
        {
            p_mainThread = mainThread;
            p_storage = new PhoneStorage(storageFolder);
        }

        public bool IsInvokeRequired => !p_mainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light, whatever the system setting, while Android's platform
        /// services report the phone's light or dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => p_mainThread.BeginInvoke(action);

        public Ticker CreateTicker() => new PhoneTicker(p_mainThread);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => p_storage;

        /// <summary>
        /// The link is only printed; on a phone, Xamarin.Forms hands it to another app, such as the
        /// browser, to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Print("[phone opens] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => p_mainThread.BeginInvoke(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => p_mainThread.Stop();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Nothing is drawn, so every view asks for a text line's size.
            return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
        }
    }

    /// <summary>The app's own storage (Forms keeps its image cache there): a folder of the phone's data folder.</summary>
    public class PhoneStorage : IIsolatedStorageFile
    {
        private readonly string p_folder;

        public PhoneStorage(string folder)
        {
            p_folder = folder;
            Directory.CreateDirectory(folder);
        }

        private string Full(string path) => Path.Combine(p_folder, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Animation ticks, about 60 a second, on the main thread.</summary>
    public class PhoneTicker : Ticker
    {
        private readonly MainThread p_mainThread;
        private Timer p_timer;

        public PhoneTicker(MainThread mainThread)
        {
            p_mainThread = mainThread;
        }

        protected override void EnableTimer()
        {
            // Ticks come from a 16 ms timer and each one reports a fixed 16 ms step, not the
            // display's frames and their measured spacing as on Android.
            p_timer = new Timer(_ => p_mainThread.BeginInvoke(() => SendSignals(16)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            p_timer?.Dispose();
            p_timer = null;
        }
    }

    /// <summary>The system styles and resources: none beyond what Forms itself defines.</summary>
    public class PhoneSystemResources : ISystemResourcesProvider, IResourceDictionary
    {
        public IResourceDictionary GetSystemResources() => this;

        /// <summary>
        /// Every lookup fails, so Device.Styles keys such as BodyStyle find no style here; on
        /// Android the platform supplies those styles.
        /// </summary>
        public bool TryGetValue(string key, out object value)
        {
            value = null;
            return false;
        }

        public event EventHandler<ResourcesChangedEventArgs> ValuesChanged { add { } remove { } }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => Enumerable.Empty<KeyValuePair<string, object>>().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Application.Properties, kept as text in a file of the phone's data folder.</summary>
    public class PhoneProperties : IDeserializer
    {
        private readonly string p_file;

        public PhoneProperties(string file)
        {
            p_file = file;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var result = new Dictionary<string, object>();
            if (File.Exists(p_file))
            {
                // Values come back as strings whatever type they were saved with, because
                // SerializePropertiesAsync turns each into invariant text, while Xamarin.Forms'
                // own deserializer gives numbers and booleans back as their types.
                foreach (var pair in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(p_file)))
                    result[pair.Key] = pair.Value;
            }
            return Task.FromResult<IDictionary<string, object>>(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in properties)
                values[pair.Key] = Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
            File.WriteAllText(p_file, System.Text.Json.JsonSerializer.Serialize(values));
            return Task.CompletedTask;
        }
    }
}

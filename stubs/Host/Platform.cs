// Stand-in for Xamarin.Forms' Android platform services: the main thread, timers, opened addresses,
// the kept Application.Properties, the system resources and the phone's notification shade.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DrabeTor.Core;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    /// <summary>
    /// The app's main thread: a loop that runs what is posted to it, with a SynchronizationContext
    /// so that awaits come back to it as they do on the phone.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; private set; }
        public event Action AfterEach;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
            {
                queue.Add(action);
            }
        }

        /// <summary>Runs the action on the main thread and waits for it, passing on its exception.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == Thread)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        public void Start()
        {
            var started = new ManualResetEventSlim();
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                started.Set();
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                        AfterEach?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[main thread] " + e);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            Thread.Start();
            started.Wait();
        }

        public void Stop() => queue.CompleteAdding();

        public void Join() => Thread.Join();
    }

    public class PlatformServices : IPlatformServices
    {
        private readonly MainLoop loop;

        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light; on the phone this follows the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        /// <summary>
        /// Only reports the address; on the phone the URI is handed to another app such as the
        /// browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => PhoneScreen.Show("browser opens " + uri);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Utils.ComputeMD5Hash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Every native view measures 0 by 0 here, whereas Android measures the real view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return await new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(FileSystem.CacheDirectory);

        public void QuitApplication() => loop.Stop();

        private class LoopTicker : Ticker
        {
            private readonly MainLoop loop;
            private Timer timer;

            public LoopTicker(MainLoop loop)
            {
                this.loop = loop;
            }

            protected override void EnableTimer()
            {
                timer = new Timer(_ => loop.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>
    /// The app's isolated storage (image cache) as a folder.
    /// </summary>
    public class FolderStore : IIsolatedStorageFile
    {
        private readonly string root;

        public FolderStore(string root)
        {
            this.root = root;
        }

        private string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.None);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Gives an empty dictionary, whereas Android supplies system styles such as those behind
        /// Device.Styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Properties in a file in the app's storage folder, so they last across starts.
    /// </summary>
    public class PropertiesDeserializer : IDeserializer
    {
        private static string StoreFile => Path.Combine(FileSystem.AppDataDirectory, "PropertyStore.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(StoreFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(StoreFile))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            // Kept as JSON, so after a restart a stored integer comes back as long and an object
            // as JObject, unlike Xamarin.Forms' own DataContract-based store.
            File.WriteAllText(StoreFile, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The phone's notification shade.
    /// </summary>
    public class NotificationShade : INotificationManager
    {
        public static readonly List<string> Showing = new List<string>();
        private int lastId;
        private bool channelCreated;

        public void Initialize()
        {
            if (!channelCreated)
            {
                channelCreated = true;
                PhoneScreen.Show("notification channel created");
            }
        }

        public int ScheduleNotification(string title, string message)
        {
            lock (Showing)
            {
                Showing.Add(title + ": " + message);
            }
            PhoneScreen.Show($"notification #{++lastId} {title}: {message}");
            return lastId;
        }

        public void ClearNotifications()
        {
            lock (Showing)
            {
                Showing.Clear();
            }
            PhoneScreen.Show("notifications cleared");
        }
    }
}

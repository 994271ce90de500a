// Stand-in for the device part of Xamarin.Essentials (NuGet serves only its reference build, which
// throws for every call). Connectivity can be switched off like airplane mode; the app's storage
// folder is the setting DRABETOR_DEVICE_DIR.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static bool AirplaneMode { get; set; }

        /// <summary>
        /// AirplaneMode is not part of Xamarin.Essentials; NetworkAccess here is only ever None or
        /// Internet, and switching it raises no ConnectivityChanged event.
        /// </summary>
        public static NetworkAccess NetworkAccess => AirplaneMode ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Folder(Environment.GetEnvironmentVariable("DRABETOR_DEVICE_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".drabetor-device"));

        public static string CacheDirectory => Folder(Path.Combine(AppDataDirectory, "cache"));

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            PhoneScreen.Show($"share sheet '{request.Title}': {request.Text}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            var file = new FileInfo(request.File.FullPath);
            PhoneScreen.Show($"share sheet '{request.Title}': file {file.FullName} ({file.Length} bytes)");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        /// <summary>
        /// Only prints the address and ignores the launch mode, unlike Essentials, which opens the
        /// address in a browser.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            PhoneScreen.Show("browser opens " + uri);
            return Task.CompletedTask;
        }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DeviceIdiom
    {
        private readonly string idiom;

        public DeviceIdiom(string idiom)
        {
            this.idiom = idiom;
        }

        public override string ToString() => idiom;
    }

    public readonly struct DevicePlatform
    {
        private readonly string platform;

        public DevicePlatform(string platform)
        {
            this.platform = platform;
        }

        public override string ToString() => platform;
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Name => Environment.MachineName;
        public static string VersionString => Environment.OSVersion.Version.ToString();
        public static DevicePlatform Platform => new DevicePlatform("Android");
        public static string Manufacturer => "Stand-in";
        public static string Model => Environment.OSVersion.Platform.ToString();
    }

    public static class VersionTracking
    {
        private static Version Version => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version;

        /// <summary>
        /// Taken from the entry assembly's version, first two parts, with the build from its third
        /// part, where Essentials reports the app package's version name and version code.
        /// </summary>
        public static string CurrentVersion => Version.ToString(2);
        public static string CurrentBuild => Version.Build.ToString();

        public static void Track()
        {
            var history = Path.Combine(FileSystem.AppDataDirectory, "versions.txt");
            if (!File.Exists(history) || !File.ReadAllText(history).Contains(CurrentVersion + "/" + CurrentBuild))
            {
                File.AppendAllText(history, CurrentVersion + "/" + CurrentBuild + Environment.NewLine);
            }
        }
    }
}

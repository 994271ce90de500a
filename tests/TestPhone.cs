using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DrabeTor.Core;
using DrabeTor.Modules;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrabeTor.Tests
{
    /// <summary>
    /// The phone the tests use: the back-end stand-in on a free port of this machine, and the app
    /// started through the host stand-in on a device folder of its own.
    /// </summary>
    public static class TestPhone
    {
        public static readonly string DeviceDir = Path.Combine(Path.GetTempPath(), "drabetor-device-" + Guid.NewGuid().ToString("N"));
        public static readonly string Store = Path.Combine(Path.GetTempPath(), "drabetor-server-" + Guid.NewGuid().ToString("N"));

        static TestPhone()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("DRABETOR_HOST", $"http://127.0.0.1:{port}/");
            Environment.SetEnvironmentVariable("DRABETOR_DEVICE_DIR", DeviceDir);
            BackEnd.Create($"http://127.0.0.1:{port}", Store).StartAsync().Wait();
        }

        /// <summary>A new phone, online, with nothing stored but a registration id when given.</summary>
        public static void Start(string registrationId = null)
        {
            if (Host.Loop == null)
            {
                NewPhone(registrationId);
                return;
            }
            // In one step of the main thread, so that no save of the last app lands in between.
            Host.Loop.Invoke(() =>
            {
                AudioManager.Refresh();
                NewPhone(registrationId);
            });
        }

        private static void NewPhone(string registrationId)
        {
            Connectivity.AirplaneMode = false;
            if (Directory.Exists(DeviceDir))
            {
                Directory.Delete(DeviceDir, true);
            }
            if (registrationId != null)
            {
                Directory.CreateDirectory(DeviceDir);
                File.WriteAllText(Path.Combine(DeviceDir, "PropertyStore.json"), "{\"RegistrationID\":\"" + registrationId + "\"}");
            }
            lock (PhoneScreen.Shown)
            {
                PhoneScreen.Shown.Clear();
            }
            lock (NotificationShade.Showing)
            {
                NotificationShade.Showing.Clear();
            }
            Host.Start();
        }

        /// <summary>A registered phone on the home page of the language.</summary>
        public static void Home(string language = "English")
        {
            Start("7");
            // A first start loads the languages twice (the home page asks for the list while the
            // menu's first load is on its way), and each load shows the home page.
            Host.WaitFor(() => Seen("page MainPage 'Home'") == 2 && Host.Texts().Contains("English"));
            if (language != "English")
            {
                Host.OpenMenu();
                Host.Tap("Language");
                Host.Row(language);
                Host.WaitFor(() => Host.Texts().Contains(language));
            }
        }

        /// <summary>
        /// The page opened for a language without its link says it is not supported (the home page
        /// hides its button, so it is pushed); offline, the button opens it with the internet message.
        /// </summary>
        public static void NotSupportedThenOffline(string language, Func<Page> page, string feature, string button)
        {
            Home(language);
            Host.Loop.Invoke(() => Host.Visible.Navigation.PushAsync(page()));
            Host.WaitFor(() => Host.Texts().Contains($"'{feature}' feature is not supported\n in the selected language ({language})."));

            Home();
            Connectivity.AirplaneMode = true;
            Host.Tap(button);
            Host.WaitFor(() => Host.Texts().Contains(Constants.ERROR_ICON + Constants.ERROR_INTERNET));
        }

        public static int Seen(string text)
        {
            lock (PhoneScreen.Shown)
            {
                return PhoneScreen.Shown.Count(s => s.Contains(text));
            }
        }

        public static bool Saw(string text) => Seen(text) > 0;

        public static void WaitToSee(string text, int seconds = 15)
        {
            Host.WaitFor(() => Saw(text), seconds);
        }
    }
}

/*
 * Covers the sign-up page. Register types a phone and a name and taps the login button. A valid
 * entry must be trimmed, posted to the back end and kept as a registration id that opens the menu
 * now and after a restart. Each invalid entry must show its own messages, and offline nothing is
 * registered.
 */
using System.IO;
using System.Linq;
using DrabeTor.Core;
using DrabeTor.UI;
using DrabeTor.UI.Menu;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace DrabeTor.Tests
{
    public class SignUpTests
    {
        private static void Register(string phone, string name)
        {
            Host.Type("txtPhone", phone);
            Host.Type("txtName", name);
            Host.Tap("btnLogin");
        }

        [Fact]
        public void AGoodEntryIsPostedItsIdStoredAndTheMenuOpensNowAndOnTheNextStart()
        {
            TestPhone.Start();
            // The spaces around the phone and the double space in the name are expected to be gone
            // from the posted record, as the check below shows.
            Register(" 9876543210 ", "John  Smith");
            // The menu must be the only page on the navigation stack, so Back cannot return to
            // sign-up.
            Host.WaitFor(() => Host.App.MainPage is NavigationPage n && n.CurrentPage is MenuPage && n.Navigation.NavigationStack.Count == 1);

            // The back end appends one line per registration, so the stored id is expected to
            // equal the number of lines.
            var posted = File.ReadLines(Path.Combine(TestPhone.Store, "registrations.jsonl")).ToList();
            Assert.Contains("\"Phone\":\"9876543210\",\"ImeiNo\":\"\",\"Name\":\"John Smith\"", posted.Last());
            Assert.Equal(posted.Count, Host.Loop.Invoke(Utils.GetRegistrationID));

            Host.Start();
            Assert.IsType<MenuPage>(Host.App.MainPage);
        }

        [Fact]
        public void EachBadEntryShowsItsMessage()
        {
            TestPhone.Start();
            Register("12345", "Jo");
            Host.WaitFor(() => Host.Text("lblError").Contains("Please enter a valid phone number"));
            Assert.Contains("Please enter a valid name", Host.Text("lblError"));

            Register("98765abc10", "John3");
            Host.WaitFor(() => Host.Text("lblError").Contains("Please enter only numbers in the phone"));
            Assert.Contains("Please enter a valid name", Host.Text("lblError"));

            // With a valid phone only the name message remains, and the app stays on the sign-up
            // page.
            Register("9876543210", "J....");
            Host.WaitFor(() => Host.Text("lblError").Trim() == "Please enter a valid name");
            Assert.IsType<LoginPage>(Host.Visible);
        }

        [Fact]
        public void OfflineShowsTheInternetMessageAndRegistersNothing()
        {
            TestPhone.Start();
            Connectivity.AirplaneMode = true;
            Register("9876543210", "John Smith");
            Host.WaitFor(() => Host.Text("lblError") == Constants.ERROR_INTERNET);
            Assert.False(Host.Loop.Invoke(Utils.CheckIfRegisteredAlready));
        }
    }
}

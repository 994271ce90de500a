/*
 * Exercises the side menu. One test chooses a language, stores it and keeps it across a restart.
 * Another recovers from a failed language fetch. A third switches the detail page between entries,
 * with Back going home and then closing the app.
 */
using DrabeTor.Core;
using DrabeTor.Modules;
using DrabeTor.UI;
using Stubs;
using Xamarin.Essentials;
using Xunit;

namespace DrabeTor.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The property is read inside Host.Loop.Invoke so the read does not race the app's own
        /// property writes on the main thread.
        /// </summary>
        private static string Stored() => Host.Loop.Invoke(() => Utils.GetPropData<string>(Constants.PROP_KEY_LANGUAGE));

        [Fact]
        public void TheDefaultIsSelectedAndStoredThenAChosenLanguageIsStoredShownAndKept()
        {
            TestPhone.Home();
            // A first start with no chosen language stores the default title.
            Assert.Equal(Constants.DEFAULT_LANG_TITLE, Stored());

            Host.OpenMenu();
            Host.Tap("Language");
            Assert.Equal(new[] { "English", "Hindi", "Tamil" }, Host.Rows());
            Host.Row("Tamil");
            Host.WaitFor(() => Host.Visible is MainPage && Host.Text("lblLanguageSelected") == "Tamil");
            Assert.Equal("Tamil", Stored());
            // Choosing Tamil also stores the whole language model, and its video link shows the
            // model matches the chosen title.
            Assert.Equal("PL-tamil", Host.Loop.Invoke(() => Utils.GetPropData<LanguageModel>(Constants.PROP_KEY_LANGUAGE_MODEL).VideoLink));

            // A restart keeps the device folder, so the stored language comes back on the home
            // page.
            Host.Start();
            Host.WaitFor(() => Host.Visible is MainPage && Host.Text("lblLanguageSelected") == "Tamil");
        }

        [Fact]
        public void AFailedFetchShowsTheErrorAndTheNextToggleFetchesAgain()
        {
            TestPhone.Home();
            // Airplane mode is set before the restart, so the menu's first language load fails and
            // shows its error text.
            Connectivity.AirplaneMode = true;
            Host.Start();
            Host.OpenMenu();
            Host.WaitFor(() => Host.Texts().Contains("Failed to fetch languages. Please ensure your have internet connection."));

            // With the network back, the next toggle of the Language entry fetches the list again.
            Connectivity.AirplaneMode = false;
            Host.Tap("Language");
            // The load that now succeeds selects the stored language and shows its home page.
            Host.WaitFor(() => Host.Visible.Title == "Home");
            Host.OpenMenu();
            Host.Tap("Language");
            Assert.Contains("Hindi", Host.Rows());
            // The error text must be gone once a fetch has succeeded.
            Assert.DoesNotContain("Failed to fetch languages. Please ensure your have internet connection.", Host.Texts());
        }

        [Fact]
        public void TheEntriesSwitchTheDetailAndBackGoesHomeThenCloses()
        {
            TestPhone.Home();
            Host.OpenMenu();
            Host.Row("Feedback");
            Host.WaitFor(() => Host.Visible is FeedbackPage);
            Host.Back();
            Host.WaitFor(() => Host.Visible is MainPage);
            Host.OpenMenu();
            Host.Row("Feedback");
            Host.WaitFor(() => Host.Visible is FeedbackPage);

            Host.OpenMenu();
            Host.Row("About Us");
            Host.WaitFor(() => Host.Visible is AboutPage);
            Host.OpenMenu();
            Host.Row("Home");
            Host.WaitFor(() => Host.Visible is MainPage);
            // Back on the home page, with no page under it, closes the app.
            Host.Back();
            Assert.True(Host.Closed);
        }
    }
}

using DrabeTor.Core;
using DrabeTor.Modules;
using DrabeTor.UI;
using Stubs;
using Xunit;

namespace DrabeTor.Tests
{
    public class AboutTests
    {
        [Fact]
        public void TheTextShowsAndEachButtonReachesThePhone()
        {
            TestPhone.Home();
            Host.OpenMenu();
            Host.Row("About Us");
            Host.WaitFor(() => Host.Visible is AboutPage);
            Assert.Contains("teaching them to obey everything I have commanded you.", Host.Text("lblAbout"));

            Host.Tap("btnShare");
            TestPhone.WaitToSee(ShareManager.Message);
            Host.Tap("btnRate");
            // The rate, web and privacy buttons are checked by the line the Browser stub prints,
            // 'browser opens ' followed by the address, so the expected text follows the constants
            // if they change.
            TestPhone.WaitToSee("browser opens " + Constants.APP_STORE_ANDROID);
            Host.Tap("btnWeb");
            TestPhone.WaitToSee("browser opens " + Constants.ABOUT_SYVEMEX_WEBSITE);
            Host.Tap("btnPrivacy");
            TestPhone.WaitToSee("browser opens " + Constants.ABOUT_SYVEMEX_PRIVACY);
            Host.Tap("btnAbout");
            TestPhone.WaitToSee($"dialog '{Constants.APP_NAME}': Version: {Constants.APP_VERSION}");
            Host.Answer("OK");
        }
    }
}

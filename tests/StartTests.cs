/*
 * Checks the start route: with nothing stored, the app shows sign-up inside a navigation page;
 * with a stored registration id, it opens the menu and home page, and the id survives a restart.
 */
using DrabeTor.Core;
using DrabeTor.UI;
using DrabeTor.UI.Menu;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace DrabeTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartSignsUpThenTheStoredRegistrationOpensTheMenuAcrossRestarts()
        {
            TestPhone.Start();
            Assert.IsType<LoginPage>(Host.Visible);
            Assert.IsType<NavigationPage>(Host.App.MainPage);

            // Passing an id writes it into the device's property store before the app starts.
            TestPhone.Start("42");
            Assert.IsType<MenuPage>(Host.App.MainPage);
            Host.WaitFor(() => Host.Visible is MainPage);

            Host.Start();
            Assert.IsType<MenuPage>(Host.App.MainPage);
            Assert.Equal(42, Host.Loop.Invoke(Utils.GetRegistrationID));
        }
    }
}

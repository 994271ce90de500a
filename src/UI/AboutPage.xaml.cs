/*
 * Code-behind for a Xamarin.Forms about page. The constructor builds the controls declared in XAML
 * and hooks the Appearing event, which fills the about label whenever the page is shown. The
 * button handlers pass to ShareManager, either sharing a message or opening store, website and
 * privacy addresses taken from Constants. One handler shows a dialog with version details
 * assembled from Constants.
 */
using System;
using Xamarin.Forms;
using DrabeTor.Modules;
using DrabeTor.Core;

namespace DrabeTor.UI
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // This must run before the Appearing handler uses lblAbout, because it creates the
            // named XAML elements.
            InitializeComponent();
            // The handler is subscribed once per page instance, and the label text is reassigned
            // on every appearance, not only the first.
            this.Appearing += AboutPage_AppearingAsync;
        }

        async void AboutPage_AppearingAsync(System.Object sender, System.EventArgs e)
        {
            var aboutTxt = "Jesus said, \"Therefore go and make disciples... teaching them to obey " +
                 "everything I have commanded you.\" Mt 28:19-20. " +
                "\nOur foundation is not the amount of media at our disposal, "+
                 "but the message we are trying to communicate. However, in order" +
                 " to cater to different audiences, we fine-tune our message, "+
                 "which is based on the Word of God to the context of the people in order to draw them closer"+
                 " to the God of the Bible. With the mission to reach 'as many people as possible' "+
                 "with the Gospel of Salvation, SYVEMEX India Media focuses on producing material "+
                 "in as many as possible. As of today, we produce programs in 120 languages across"+
                 " the country and having a goal to touch 150 by 2020.";

            lblAbout.Text = aboutTxt;
        }

        async void OnShareClicked(System.Object sender, System.EventArgs args)
        {
            ShareManager.ShareAsMessage();
        }

        async void OnRateClicked(System.Object sender, System.EventArgs args)
        {
            ShareManager.OpenUrl(Constants.APP_STORE_ANDROID);
        }

        async void OnWebClicked(System.Object sender, System.EventArgs args)
        {
            ShareManager.OpenUrl(Constants.ABOUT_SYVEMEX_WEBSITE);
        }

        async void OnPrivacyClicked(System.Object sender, System.EventArgs args)
        {
            ShareManager.OpenUrl(Constants.ABOUT_SYVEMEX_PRIVACY);
        }

        async void OnAboutAppClicked(System.Object sender, System.EventArgs args)
        {
            var verStr = "";
            verStr += "Version: " + Constants.APP_VERSION + Environment.NewLine;
            verStr += "Build: " + Constants.APP_BUILD + Environment.NewLine;
            verStr += Environment.NewLine;
            verStr += Constants.APP_COPYRIGHT;

            // The await makes the handler resume only after the user dismisses the alert with OK.
            await DisplayAlert(Constants.APP_NAME, verStr, "OK");
        }
    }
}

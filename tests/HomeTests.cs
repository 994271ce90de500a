/*
 * Drives the home page through Host and TestPhone, which start a registered phone on a chosen
 * language. The tests check what the page shows and where its banner and buttons lead. They also
 * check what the page does once the stored language is removed, and how the two daily clips play
 * and stop. Host.Loop.Invoke runs reads and pushes on the app's main thread. Host.WaitFor polls
 * until its condition holds, so every check waits for asynchronous loads instead of assuming they
 * are finished.
 */
using System.Reflection;
using DrabeTor.Core;
using DrabeTor.UI;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace DrabeTor.Tests
{
    public class HomeTests
    {
        [Fact]
        public void HomeShowsTheLanguageNewsAndBannerAndEachButtonOpensItsPage()
        {
            TestPhone.Home();
            // The news label's source is an HTML web source, so its Html is read on the main
            // thread and searched for the English news line the back end serves.
            Assert.Contains("New series on the Psalms starts this week & runs daily.", Host.Loop.Invoke(() => ((HtmlWebViewSource)Host.Find<WebView>("lblNews").Source).Html));
            Host.Tap("imgBanner");
            TestPhone.WaitToSee("browser opens https://www.media-ministry.example/events");

            // Each button push is followed by Back, so the next tap finds the home page again.
            Host.Tap("btnRadio");
            Host.WaitFor(() => Host.Visible is RadioPage);
            Host.Back();
            Host.Tap("btnAudio");
            Host.WaitFor(() => Host.Visible is AudiosPage);
            Host.Back();
            Host.Tap("btnVideo");
            Host.WaitFor(() => Host.Visible is VideosPage);
            Host.Back();

            Host.Tap("lblLanguageSelected");
            Host.WaitFor(() => Host.Rows().Contains("Tamil"));
        }

        [Fact]
        public void WithoutAStoredLanguageHomeAsksForOneAndRadioAndAudioSayNotSupported()
        {
            TestPhone.Home();
            // Removing the stored language model and reopening Home through the menu leaves the
            // page without a model, so it offers the language list and hides the radio button.
            Host.Loop.Invoke(() => Application.Current.Properties.Remove(Constants.PROP_KEY_LANGUAGE_MODEL));
            Host.OpenMenu();
            Host.Row("Home");
            Host.WaitFor(() => Host.Rows().Contains("Tamil"));
            Assert.False(Host.IsShown("btnRadio"));

            // The radio button is hidden, so the page is pushed directly; it must say the feature
            // is not supported and keep its player view hidden.
            Host.Loop.Invoke(() => Host.Visible.Navigation.PushAsync(new RadioPage()));
            Host.WaitFor(() => Host.Visible is RadioPage && Host.IsShown("lblNotSupported") && !Host.IsShown("viewRadio"));
            Host.Loop.Invoke(() => Application.Current.Properties.Remove(Constants.PROP_KEY_LANGUAGE));
            Host.Loop.Invoke(() => Host.Visible.Navigation.PushAsync(new AudiosPage()));
            Host.WaitFor(() => Host.Visible is AudiosPage && Host.IsShown("lblNotSupported") && !Host.IsShown("viewAudio"));
        }

        [Fact]
        public void OnlyTheLinksTheLanguageHasShowTheirButtons()
        {
            TestPhone.Home("Tamil");
            Assert.True(Host.IsShown("btnVideo"));
            Assert.False(Host.IsShown("btnAudio") || Host.IsShown("btnRadio") || Host.IsShown("thoughtPlayerView") || Host.IsShown("promisePlayerView") || Host.IsShown("imgBanner"));
        }

        [Fact]
        public void TheDaysClipsPlayAndStopAndTheEndOfOneOffersToShare()
        {
            TestPhone.Home();
            var home = Host.Visible;
            var promiseLink = typeof(MainPage).GetField("promiseLink", BindingFlags.NonPublic | BindingFlags.Instance);
            // promiseLink is private, so it is read by reflection; waiting for it to end with the
            // day's clip path makes sure the clip link is loaded before the promise player is
            // tapped.
            Host.WaitFor(() => ((string)promiseLink.GetValue(home)).EndsWith("media/english/promise/day-promise-1.wav"));

            Host.Tap("thoughtPlayerView");
            Host.WaitFor(() => Host.Text("lblThoughtStatus") == "Playing...");
            Host.Tap("thoughtPlayerView");
            Host.WaitFor(() => Host.Text("lblThoughtStatus") == "Tap to Play");

            Host.Tap("promisePlayerView");
            Host.WaitFor(() => Host.Text("lblPromiseStatus") == "Playing...");
            // Playing the promise clip to its end raises the share prompt, and by then the status
            // is already back to "Tap to Play".
            TestPhone.WaitToSee("action sheet 'Found this app useful?': [Share this app] [Support us!] [Cancel]");
            Assert.Equal("Tap to Play", Host.Text("lblPromiseStatus"));
            Host.Answer("Share this app");
            TestPhone.WaitToSee("share sheet");
        }
    }
}

/*
 * Checks the radio page. PlayRadio opens it from home and taps play until the status reads
 * "Playing...". The tests then check the title, stream name, notification and stopping, what Back
 * does while playing, and the texts for an unsupported language and for offline.
 */
using DrabeTor.Core;
using DrabeTor.Modules;
using DrabeTor.UI;
using Stubs;
using Xamarin.Essentials;
using Xunit;

namespace DrabeTor.Tests
{
    public class RadioTests
    {
        private static void PlayRadio()
        {
            TestPhone.Home();
            Host.Tap("btnRadio");
            Host.WaitFor(() => Host.Visible is RadioPage);
            // The same id is tapped twice: first the home page's button opens the page, then the
            // radio page's own button starts the stream.
            Host.Tap("btnRadio");
            Host.WaitFor(() => Host.Text("lblStatus") == "Playing...");
        }

        [Fact]
        public void TheStreamPlaysWithItsTitleAndNotificationAndATapStopsIt()
        {
            PlayRadio();
            Assert.Equal("Radio | English - Live", Host.Visible.Title);
            Host.WaitFor(() => Host.Text("lblTitle") == "english.wav");
            // Exactly one notification names the stream URL built from the configured host;
            // stopping must clear it.
            Assert.Equal(new[] { $"Radio: Playing radio stream: {Config.URL_HOST}radio/english.wav" }, NotificationShade.Showing);

            Host.Tap("btnRadio");
            Host.WaitFor(() => Host.Text("lblStatus") == AudioManager.EVENT_STOPPED);
            Assert.Empty(NotificationShade.Showing);
        }

        [Fact]
        public void BackWhilePlayingAsksToMinimiseThenGoesOnOrStops()
        {
            PlayRadio();
            Host.Back();
            // Answering Yes sends the app to the background, so playback goes on and the radio
            // page stays on top.
            Host.Answer("Yes");
            TestPhone.WaitToSee("home screen: the app went to the background, playback goes on");
            Assert.True(Host.Loop.Invoke(AudioManager.IsPlaying));
            Assert.IsType<RadioPage>(Host.Visible);

            Host.Back();
            // Answering No stops playback, clears the notification and returns to the home page.
            Host.Answer("No");
            Host.WaitFor(() => Host.Visible is MainPage);
            Host.WaitFor(() => !AudioManager.IsPlaying());
            Assert.Empty(NotificationShade.Showing);
        }

        [Fact]
        public void ALanguageWithoutRadioAndOfflineShowTheirTexts()
        {
            TestPhone.NotSupportedThenOffline("Tamil", () => new RadioPage(), "Radio", "btnRadio");
            Assert.False(Host.IsShown("btnRadio"));
        }
    }
}

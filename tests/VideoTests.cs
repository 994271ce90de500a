/*
 * Checks the video list for English: two rows, and the counts and thumbnail of the first item read
 * from the view model. Tapping a row must open its video in the browser each time. The
 * unsupported-language and offline texts follow.
 */
using System.Linq;
using DrabeTor.Core;
using DrabeTor.Modules;
using DrabeTor.UI;
using Stubs;
using Xamarin.Essentials;
using Xunit;

namespace DrabeTor.Tests
{
    public class VideoTests
    {
        [Fact]
        public void ThePlaylistShowsEachVideosCountsAndATapOpensIt()
        {
            TestPhone.Home();
            Host.Tap("btnVideo");
            Host.WaitFor(() => Host.Visible is VideosPage && Host.Rows().Count == 2);
            Assert.Equal(new[] { "Hope for today", "Walking in faith" }, Host.Rows());
            var first = Host.Loop.Invoke(() => ((YoutubeViewModel)Host.Visible.BindingContext).YoutubeItems.First());
            Assert.Equal((12045L, 310L, 42L), (first.ViewCount, first.LikeCount, first.CommentCount));
            // The thumbnail URL is expected under the configured host.
            Assert.Equal(Config.URL_HOST + "media/banner.png", first.DefaultThumbnailUrl);

            Host.Row("Walking in faith");
            TestPhone.WaitToSee("browser opens https://www.youtube.com/watch?v=vid-en-2");
            // Tapping the same row again must open it a second time, so the count of sightings
            // reaches two.
            Host.Row("Walking in faith");
            Host.WaitFor(() => TestPhone.Seen("browser opens https://www.youtube.com/watch?v=vid-en-2") == 2);
        }

        [Fact]
        public void ALanguageWithoutVideosAndOfflineShowTheirTexts()
        {
            TestPhone.NotSupportedThenOffline("Hindi", () => new VideosPage(), "Video", "btnVideo");
            // The unsupported page shows no rows.
            Assert.Empty(Host.Rows());
        }
    }
}

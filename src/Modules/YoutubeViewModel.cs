/*
 * Fills a bindable list from a YouTube playlist in two requests: the playlist items give each
 * video's ID, title and thumbnail, then one videos request gives their counts. The list is filled
 * only after both requests succeed; any earlier error goes to the console and leaves the list
 * empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using DrabeTor.Core;
using DrabeTor.UI;
using Newtonsoft.Json.Linq;

namespace DrabeTor.Modules
{
    public class YoutubeItem
    {
        public string VideoId { get; set; }
        public string Title { get; set; }
        public string DefaultThumbnailUrl { get; set; }
        public long ViewCount { get; set; }
        public long LikeCount { get; set; }
        public long CommentCount { get; set; }
    }

    /// <summary>
    /// A playlist's videos with their statistics, read from the YouTube Data API.
    /// </summary>
    public class YoutubeViewModel
    {
        public ObservableCollection<YoutubeItem> YoutubeItems { get; } = new ObservableCollection<YoutubeItem>();

        public YoutubeViewModel(string playlist)
        {
            // The load is not awaited, so the constructor returns at once and the items arrive
            // later through the collection's change events.
            LoadPlaylistAsync(playlist);
        }

        private async void LoadPlaylistAsync(string playlist)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // No page token is sent, so only the first page, holding at most
                    // VideosPage.YT_PLAYLIST_MAX_RESULTS items, is read.
                    var list = JObject.Parse(await client.GetStringAsync(Config.URL_YOUTUBE_API + "playlistItems?part=snippet&maxResults="
                        + VideosPage.YT_PLAYLIST_MAX_RESULTS + "&playlistId=" + Uri.EscapeDataString(playlist) + "&key=" + Config.YOUTUBE_API_KEY));
                    var items = list["items"].Select(i => i["snippet"]).Select(s => new YoutubeItem
                    {
                        VideoId = (string)s["resourceId"]["videoId"],
                        Title = (string)s["title"],
                        DefaultThumbnailUrl = (string)s["thumbnails"]?["default"]?["url"]
                    }).ToList();

                    // All IDs go into one comma-separated parameter; for example, IDs a and b give
                    // id=a,b.
                    var videos = JObject.Parse(await client.GetStringAsync(Config.URL_YOUTUBE_API + "videos?part=statistics&id="
                        + string.Join(",", items.Select(i => i.VideoId)) + "&key=" + Config.YOUTUBE_API_KEY));
                    foreach (var video in videos["items"])
                    {
                        // Results are matched by ID rather than by order; a video listed twice
                        // gets its counts on its first item only.
                        var item = items.First(i => i.VideoId == (string)video["id"]);
                        // A missing or null count becomes 0.
                        item.ViewCount = (long?)video["statistics"]["viewCount"] ?? 0;
                        item.LikeCount = (long?)video["statistics"]["likeCount"] ?? 0;
                        item.CommentCount = (long?)video["statistics"]["commentCount"] ?? 0;
                    }
                    items.ForEach(YoutubeItems.Add);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}

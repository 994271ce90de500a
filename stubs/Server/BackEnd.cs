// Stand-in for the app's web back end and the two YouTube Data API reads the app makes: a minimal API
// on this machine serving the language XML, the archive listings, the day's clips, the media files,
// the radio streams and the playlists from data/, and keeping each registration and feedback post.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace Stubs
{
    public static class BackEnd
    {
        public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>The server on the given address; posts are kept in the store folder.</summary>
        public static WebApplication Create(string url, string store)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            Directory.CreateDirectory(store);
            var media = Path.Combine(DataFolder, "media");

            string Host(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

            app.MapGet("/api/languages", (HttpRequest request) =>
                Results.Text(File.ReadAllText(Path.Combine(DataFolder, "languages.xml")).Replace("{host}", Host(request)), "application/xml"));

            app.MapGet("/api/archive/dirs", (string path) => Listing(Path.Combine(media, path, "dirs.json")));
            app.MapGet("/api/archive/files", (string path) => Listing(Path.Combine(media, path, "files.json")));

            // The day's clip in each folder: the folder's files in turn, one a day.
            app.MapGet("/api/daily", (HttpRequest request, string thoughtdir, string promisedir) =>
            {
                string Today(string folder)
                {
                    var files = Directory.GetFiles(Path.Combine(media, folder), "*.wav").Select(Path.GetFileName).OrderBy(f => f).ToArray();
                    return Host(request) + "media/" + folder + "/" + files[DateTime.Today.DayOfYear % files.Length];
                }
                return Results.Text(new JsonArray(new JsonObject { ["thought"] = Today(thoughtdir), ["promise"] = Today(promisedir) }).ToJsonString(), "application/json");
            });

            app.MapPost("/api/registration", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                // A registration needs a phone and a name; otherwise the id is 0, which the app takes as a refusal.
                var id = string.IsNullOrWhiteSpace(form["Phone"]) || string.IsNullOrWhiteSpace(form["Name"]) ? 0 : Keep(store, "registrations", form);
                return Results.Text(new JsonObject { ["response"] = new JsonArray(new JsonObject { ["RegistrationID"] = id.ToString() }) }.ToJsonString(), "application/json");
            });

            app.MapPost("/api/feedback", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var id = string.IsNullOrWhiteSpace(form["Comments"]) ? 0 : Keep(store, "feedback", form);
                return Results.Text(new JsonObject { ["response"] = new JsonObject { ["RegistrationID"] = new JsonArray(JsonValue.Create(id.ToString())) } }.ToJsonString(), "application/json");
            });

            // The real playlistItems call needs an API key and a part value and pages its results
            // with nextPageToken; here both values are ignored, no token is given, and an unknown
            // playlist gives an empty list instead of a not-found error.
            app.MapGet("/youtube/v3/playlistItems", (HttpRequest request, string playlistId, int maxResults) =>
            {
                // maxResults must be present, since a missing int query value fails binding with a
                // 400, whereas the real API defaults to 5 and allows at most 50; every item also
                // gets the local banner as its only thumbnail.
                var items = Playlist(playlistId).Take(maxResults).Select(v => new JsonObject
                {
                    ["snippet"] = new JsonObject
                    {
                        ["title"] = v["title"].ToString(),
                        ["resourceId"] = new JsonObject { ["videoId"] = v["id"].ToString() },
                        ["thumbnails"] = new JsonObject { ["default"] = new JsonObject { ["url"] = Host(request) + "media/banner.png" } }
                    }
                });
                return Results.Text(new JsonObject { ["items"] = new JsonArray(items.ToArray()) }.ToJsonString(), "application/json");
            });

            // Statistics come back whatever part is asked for, unlike the real API, which returns
            // only the requested parts.
            app.MapGet("/youtube/v3/videos", (string id) =>
            {
                var ids = id.Split(',');
                var items = Directory.GetFiles(Path.Combine(DataFolder, "youtube")).SelectMany(f => Playlist(Path.GetFileNameWithoutExtension(f)))
                    .Where(v => ids.Contains(v["id"].ToString())).Select(v => new JsonObject
                    {
                        ["id"] = v["id"].ToString(),
                        ["statistics"] = new JsonObject { ["viewCount"] = v["views"].ToString(), ["likeCount"] = v["likes"].ToString(), ["commentCount"] = v["comments"].ToString() }
                    });
                return Results.Text(new JsonObject { ["items"] = new JsonArray(items.ToArray()) }.ToJsonString(), "application/json");
            });

            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(media), RequestPath = "/media", ServeUnknownFileTypes = true });
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(DataFolder, "radio")), RequestPath = "/radio" });
            return app;
        }

        private static IResult Listing(string file)
        {
            return File.Exists(file) ? Results.Text(File.ReadAllText(file), "application/json") : Results.NotFound();
        }

        private static JsonArray Playlist(string playlistId)
        {
            var file = Path.Combine(DataFolder, "youtube", playlistId + ".json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
        }

        /// <summary>Keeps a posted form as one JSON line and gives its number as the new id.</summary>
        private static int Keep(string store, string kind, IFormCollection form)
        {
            lock (typeof(BackEnd))
            {
                var file = Path.Combine(store, kind + ".jsonl");
                var id = (File.Exists(file) ? File.ReadLines(file).Count() : 0) + 1;
                File.AppendAllText(file, JsonSerializer.Serialize(form.ToDictionary(f => f.Key, f => f.Value.ToString())) + Environment.NewLine);
                return id;
            }
        }
    }
}

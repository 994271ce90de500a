/*
 * Gathers the addresses the app talks to: the back end's base address with its relative API paths,
 * the YouTube Data API endpoint and key, and the store and contribute links. The host, the API
 * address and the key come from environment variables when they are set.
 */
using System;

namespace DrabeTor.Core
{
    public static class Config
    {
        // The back end's address is a setting; its default is this machine.
        public static string URL_HOST = Environment.GetEnvironmentVariable("DRABETOR_HOST") ?? "http://127.0.0.1:5080/";

        public static string API_LANGUAGES = "api/languages";
        public static string API_ARCHIVE_DIR = "api/archive/dirs?path=";
        public static string API_ARCHIVE_FILE = "api/archive/files?path=";
        public static string API_DAILYFILE = "api/daily?type=audio";
        public static string API_FEEDBACK = "api/feedback";
        public static string API_REGISTRATION = "api/registration";
        /// <summary>
        /// Built from URL_HOST when the class is initialised, so a later change to URL_HOST doesn't
        /// reach it.
        /// </summary>
        public static string URL_MEDIA = URL_HOST + "media/";

        public static string URL_YOUTUBE_API = Environment.GetEnvironmentVariable("DRABETOR_YOUTUBE_API") ?? URL_HOST + "youtube/v3/";
        public static string YOUTUBE_API_KEY = Environment.GetEnvironmentVariable("DRABETOR_YOUTUBE_KEY") ?? "";

        public static string PACKAGE_NAME = "com.contoso.media";
        public static string URL_APP = "https://play.example.com/store/apps/details?id=" + PACKAGE_NAME;
        public static string URL_CONTRIBUTE = "https://www.media-ministry.example/contribute";
    }
}

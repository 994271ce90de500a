/*
 * Downloads an XML list of radio streams from a configured server and turns each stream element
 * into a LanguageModel holding its title, tagline, links, news text and banner details.
 * FetchLanguagesFromServerAsync checks the network, builds the URL and sends a GET request. On a
 * success status it passes the response body to parseLanguageXml. Errors are swallowed, so callers
 * see either null or a list that leaves out any malformed streams.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Xml;
using DrabeTor.Core;

namespace DrabeTor.Modules
{
    public class LanguageModel
    {
        public LanguageModel()
        {

        }

        public string Title { get; set; }
        public string Tagline { get; set; }
        public string RadioLink { get; set; }
        public string AudioArchiveLink { get; set; }
        public string VideoLink { get; set; }
        public string ThoughtOfDayLink { get; set; }
        public string PromiseOfDayLink { get; set; }
        public string News { get; set; }
        public string BannerImageLink { get; set; }
        public string BannerHyperlink { get; set; }

        public string GetDisplayTitle
        {
            get
            {
                // Tagline must be non-null, because Trim is called on it. A blank tagline is
                // dropped: Title "A" with Tagline "  " gives "A", while Tagline "B" gives "A - B".
                return Title + (Tagline.Trim().Equals("") ? "" : " - " + Tagline);
            }
        }
    }

    public class LanguageManager
    {
        /// <summary>
        /// Element names read by parseLanguageXml: streams sit at /radio/stream, and bannerpath and
        /// bannerlink are nested inside banner rather than directly under stream.
        /// </summary>
        public static string TAG_ROOT = "radio";
        public static string TAG_STREAM = "stream";
        public static string TAG_TITLE = "title";
        public static string TAG_TAGLINE = "tagline";
        public static string TAG_RADIOLINK = "link";
        public static string TAG_AUDIOLINK = "archive";
        public static string TAG_VIDEOLINK = "videolink";
        public static string TAG_PROMISELINK = "promise";
        public static string TAG_THOUGHTLINK = "thought";
        public static string TAG_NEWS = "news";
        public static string TAG_BANNER = "banner";
        public static string TAG_BANNER_IMG = "bannerpath";
        public static string TAG_BANNERLINK = "bannerlink";
        

        public LanguageManager()
        {

        }

        public async Task<List<LanguageModel>> FetchLanguagesFromServerAsync()
        {
            string url;
            List<LanguageModel> languages = null;
            // With no network the request is never attempted and null is returned, so callers must
            // handle null as well as an empty list.
            if(!Utils.IsNetworkAvailable())
            {
                return null;
            }
            try
            {
               
                // Formatting with string.Empty fills any {0} placeholder in the combined host and
                // path with nothing.
                url = string.Format(Config.URL_HOST + Config.API_LANGUAGES, string.Empty);
                using (var client = new HttpClient())
                {
                    using (var response = await client.GetAsync(
                            new Uri(url, UriKind.Absolute)
                        ))
                    {
                        // A non-success status, like any exception caught below, leaves languages
                        // null.
                        if (response.IsSuccessStatusCode)
                        {

                            languages = parseLanguageXml(await response.Content.ReadAsStringAsync());

                        }
                    }
                }

            }
            catch(Exception)
            {

            }
            return languages;
        }


        private List<LanguageModel> parseLanguageXml(string xmlContent)
        {
            XmlDocument doc;
            XmlNodeList nodes;
            List<LanguageModel> languages = null;
            try
            {
                doc = new XmlDocument();
                // Clearing the resolver stops LoadXml from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(xmlContent);
                // The path is absolute, so a root element not named radio yields no nodes and an
                // empty list.
                nodes = doc.DocumentElement.SelectNodes("/" + TAG_ROOT + "/" + TAG_STREAM);

                languages = new List<LanguageModel>();
                foreach(XmlNode node in nodes)
                {
                    // A missing child element makes SelectSingleNode return null and the InnerText
                    // access throw. Only that stream is skipped, and the other streams are still
                    // added.
                    try
                    {
                        LanguageModel lang = new LanguageModel();
                        lang.Title = node.SelectSingleNode(TAG_TITLE).InnerText.Trim();
                        lang.Tagline = node.SelectSingleNode(TAG_TAGLINE).InnerText.Trim();
                        lang.RadioLink = node.SelectSingleNode(TAG_RADIOLINK).InnerText.Trim();
                        lang.AudioArchiveLink = node.SelectSingleNode(TAG_AUDIOLINK).InnerText.Trim();
                        lang.VideoLink = node.SelectSingleNode(TAG_VIDEOLINK).InnerText.Trim();
                        lang.ThoughtOfDayLink = node.SelectSingleNode(TAG_THOUGHTLINK).InnerText.Trim();
                        lang.PromiseOfDayLink = node.SelectSingleNode(TAG_PROMISELINK).InnerText.Trim();
                        lang.News = node.SelectSingleNode(TAG_NEWS).InnerText.Trim();
                        lang.BannerImageLink = node.SelectSingleNode(TAG_BANNER).SelectSingleNode(TAG_BANNER_IMG).InnerText.Trim();
                        lang.BannerHyperlink = node.SelectSingleNode(TAG_BANNER).SelectSingleNode(TAG_BANNERLINK).InnerText.Trim();
                        languages.Add(lang);
                    }
                    catch (Exception)
                    {

                    }

                }

            }
            catch(Exception)
            {

            }


            // Null if the XML failed to load, otherwise only the streams with every field present,
            // possibly none.
            return languages;
        }
    }
}

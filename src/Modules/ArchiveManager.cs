using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System;
using Plugin.DownloadManager;
using DrabeTor.Core;

namespace DrabeTor.Modules
{
    public class ArchiveManager
    {
        public static string TAG_FILE = "file";
        public static string TAG_TITLE = "title";
        public static string TAG_ARTIST = "artist";
        public static string TAG_FOLDER = "dir";
        public static string TAG_DESCRIPTION = "desc";
        public static string TAG_ALLOWDIRDOWNLOAD = "download";

        public ArchiveManager()
        {

        }

        /// <summary>
        /// Returns null when offline, on a non-success status or on any request error. An empty
        /// JSON array gives an empty list, so null means nothing was fetched.
        /// </summary>
        public async System.Threading.Tasks.Task<List<FileModel>> FetchFilesFromServerAsync(bool isDirectory, string archivePath)
        {
            List<FileModel> files = null;

            // if network offline do not try to fetch folderContents list
            if (!Utils.IsNetworkAvailable())
            {
                return files;
            }

            try
            {
                // archivePath is appended to the host and endpoint as given, with no escaping, after
                // the format call, so a brace in it is kept as it is.
                Uri url = new Uri(string.Format(Config.URL_HOST + (isDirectory ? Config.API_ARCHIVE_DIR : Config.API_ARCHIVE_FILE), string.Empty) + archivePath);

                using (HttpClient client = new HttpClient())
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string jsonContent = await response.Content.ReadAsStringAsync();
                            files = parseJsonResponse(isDirectory, jsonContent);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return files;
        }

        /// <summary>
        /// Expects a JSON array of objects; a body that does not parse gives null. An item that
        /// throws ends the loop and returns the items parsed so far. A missing key reads as empty
        /// text, so an item without a title gets the default one.
        /// </summary>
        private List<FileModel> parseJsonResponse(bool isDirectory, string jsonContent)
        {
            List<FileModel> files = null;
            try
            {
                JArray items = JArray.Parse(jsonContent);
                files = new List<FileModel>();
                foreach (JObject item in items)
                {
                    FileModel fileTemp = new FileModel();

                    fileTemp.AllowDirDownload = false;
                    if (isDirectory)
                    {
                        // A folder's "dir" value is its name and, once cleaned, also its title.
                        fileTemp.FileName = (string)item.GetValue(TAG_FOLDER);
                        fileTemp.Title = CleanString((string)item.GetValue(TAG_FOLDER));
                        fileTemp.Tagline = CleanString((string)item.GetValue(TAG_DESCRIPTION));
                        // Set only when the key exists and its trimmed text is exactly lower-case
                        // "true".
                        if (item[TAG_ALLOWDIRDOWNLOAD] != null && CleanString((string)item.GetValue(TAG_ALLOWDIRDOWNLOAD)).Equals("true"))
                        {
                            fileTemp.AllowDirDownload = true;
                        }
                    }
                    else
                    {
                        fileTemp.FileName = (string)item.GetValue(TAG_FILE);
                        fileTemp.Title = CleanString((string)item.GetValue(TAG_TITLE));
                        fileTemp.Tagline = CleanString((string)item.GetValue(TAG_ARTIST));
                    }

                    if (fileTemp.Title.Trim().Equals(""))
                    {
                        fileTemp.Title = Constants.DEFAULT_PROG_NAME;
                    }

                    fileTemp.IsDirectory = isDirectory;
                    files.Add(fileTemp);
                }
            }
            catch (Exception)
            {
            }
            return files;
        }

        /// <summary>
        /// Decodes only these two entities; any others stay as they are. Because "&amp;#039;" is
        /// replaced first, "&amp;amp;#039;" becomes "&amp;#039;", not "'".
        /// </summary>
        private string CleanString(string input)
        {
            input = (input ?? "").Trim();
            input = input.Replace("&#039;", "'");
            input = input.Replace("&amp;", "&");

            return input;
        }
    }
}

/*
 * Lists and deletes downloaded audio under the app data folder's Audio directory, with one folder
 * for each language. Listings become FileModel entries flagged as offline and sorted by full path;
 * deletions run on a worker thread and report success as a bool instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DrabeTor.Modules
{
    /// <summary>
    /// The downloaded audio on the device: one folder a language, one sub-folder an archive folder.
    /// Downloaded folders and files are named by their full path.
    /// </summary>
    public static class DirectoryBrowser
    {
        public static string GetAudioDownloadDirectory(string language)
        {
            return Path.Combine(FileSystem.AppDataDirectory, "Audio", language);
        }

        public static List<FileModel> GetDownloadedDirectories(string language)
        {
            var root = GetAudioDownloadDirectory(language);
            // A language with nothing downloaded yet has no folder, so this gives an empty list
            // instead of letting GetDirectories throw.
            if (!Directory.Exists(root))
            {
                return new List<FileModel>();
            }
            // FileName holds the full path, which is what GetDownloadedFiles expects.
            return Directory.GetDirectories(root).OrderBy(d => d)
                .Select(d => new FileModel { Title = Path.GetFileName(d), Tagline = "Downloaded", FileName = d, IsDirectory = true, IsOfflineResource = true })
                .ToList();
        }

        public static List<FileModel> GetDownloadedFiles(string directory)
        {
            // The folder must exist, or GetFiles throws; Title drops the extension.
            return Directory.GetFiles(directory).OrderBy(f => f)
                .Select(f => new FileModel { Title = Path.GetFileNameWithoutExtension(f), Tagline = "Downloaded", FileName = f, IsOfflineResource = true })
                .ToList();
        }

        public static Task<bool> DeleteDirectory(string path)
        {
            // Deletes the folder together with everything in it.
            return Task.Run(() => Delete(() => Directory.Delete(path, true)));
        }

        public static Task<bool> DeleteFile(string path)
        {
            return Task.Run(() => Delete(() => File.Delete(path)));
        }

        private static bool Delete(Action delete)
        {
            try
            {
                delete();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }
    }
}

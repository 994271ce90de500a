/*
 * Shows a download panel that fetches a set of files into a subfolder of the language's audio
 * download directory, one file at a time. Init must run first to set the root folder and clear
 * cancellation. CheckFilesToDownload then drops files already on disk, and TriggerDownload hands
 * each URL to the cross-platform download manager, polling its status every second to drive a
 * per-file bar and an overall bar. A static cancel flag, set by the button, is read by the polling
 * loop and after each file. At the end the panel reports success or failure, or it closes on
 * cancellation.
 */
using Android.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DrabeTor.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrabeTor.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloaderView : ContentView
    {
        private string DownloadsRootDir;
        /// <summary>
        /// Static, so every DownloaderView shares it. Only Init clears it, so a run started after a
        /// cancel without calling Init again aborts right after its first file starts.
        /// </summary>
        static bool cancelFlag;

        public DownloaderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The reset is queued to the main thread, so it can take effect after TriggerDownload has
        /// already made the panel visible.
        /// </summary>
        private void InitializeUI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                fileDownloadProgress.Progress = 0;
                downloadProgress.Progress = 0;
                downloadStatus.Text = "Preparing to download...";
                btnCancel.Text = "Cancel";
            });
        }

        public void Close()
        {
            this.DownloaderContentView.IsVisible = false;
        }

        /// <summary>
        /// The OK button shown after completion also lands here, so it sets the flag too.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs args)
        {
            cancelFlag = true;
            Close();
        }

        /// <summary>
        /// Must be called before CheckFilesToDownload or TriggerDownload, because both build paths
        /// from DownloadsRootDir.
        /// </summary>
        public void Init(string language)
        {
            cancelFlag = false;

            DownloadsRootDir = DirectoryBrowser.GetAudioDownloadDirectory(language);
            if (!Directory.Exists(DownloadsRootDir))
            {
                Directory.CreateDirectory(DownloadsRootDir);
            }
            else
            {
                Console.WriteLine("Directory exist already");
            }
        }

        /// <summary>
        /// Matches by FileName inside the root/directory subfolder. For example, with three files
        /// of which one exists, two are returned. If the subfolder is missing, the caller's own
        /// list object is returned.
        /// </summary>
        public List<FileModel> CheckFilesToDownload(List<FileModel> files, string directory)
        {
            List<FileModel> filesToDownload = new List<FileModel>();

            var directoryName = Path.Combine(DownloadsRootDir, directory);
            if (!Directory.Exists(directoryName))
            {
                return files;
            }

            foreach (var item in files)
            {
                var locationPath = Path.Combine(directoryName, item.FileName);
                if (!File.Exists(locationPath))
                {
                    filesToDownload.Add(item);
                }
            }

            return filesToDownload;
        }

        /// <summary>
        /// Keys are download URLs. Returns true only when no cancel happened, no exception was
        /// thrown and no file ended as FAILED.
        /// </summary>
        public async Task<bool> TriggerDownload(Dictionary<string, FileModel> filesWithUrl, string directory)
        {
            string fileUrl = "";
            string downloadedFileName = "";
            string folderName = "";
            int downloadCounter = 0;
            int totalFiles = filesWithUrl.Count;
            bool cancelledInOs = false;
            bool downloadFailed = false;

            
            InitializeUI();
            DownloaderContentView.IsVisible = true;

            try
            {
                folderName = Path.Combine(DownloadsRootDir, directory);
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }

                var downloadManager = Plugin.DownloadManager.CrossDownloadManager.Current;

                // The saved name is the last segment of the URL's path, not FileModel.FileName,
                // and any query string is ignored. For example, path /a/b/track1.mp3 gives
                // track1.mp3.
                downloadManager.PathNameForDownloadedFile = (file) =>
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse(file.Url);
                    string fileName = uri.Path.Split('/').Last();
                    return Path.Combine(folderName, fileName);
                };

                foreach (KeyValuePair<string, FileModel> entry in filesWithUrl)
                {
                    fileUrl = entry.Key;
                    downloadedFileName = entry.Value.FileName;
                    downloadCounter++;


                    Device.BeginInvokeOnMainThread(() =>
                    {
                        fileDownloadProgress.Progress = 0;
                        // Overall progress counts the file being started. With four files, the
                        // second shows 0.5.
                        downloadProgress.Progress = (double)downloadCounter / totalFiles;
                        downloadStatus.Text = "Downloading file (" + downloadCounter + " of " + totalFiles + ")";
                    });

                    var file = downloadManager.CreateDownloadFile(fileUrl);
                    downloadManager.Start(file, autoDeleteInvalidFile: true);

                    // Runs the wait off the UI thread. It leaves once the status is no longer
                    // active or the cancel flag is set.
                    await Task.Run(async () =>
                    {
                        bool isDownloading = true;
                        while (isDownloading && !cancelFlag)
                        {
                            isDownloading = IsDownloading(file);
                            var bytesExpected = file.TotalBytesExpected;
                            var bytesWritten = file.TotalBytesWritten;
                            // The per-file bar moves only once the expected size is known. Until
                            // then it stays at zero.
                            if (bytesExpected > 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    fileDownloadProgress.Progress = (double)bytesWritten / bytesExpected;
                                    
                                });
                            }

                            await Task.Delay(1000);
                        }

                        // A CANCELED status not caused by the flag ends the whole batch.
                        if (file.Status == Plugin.DownloadManager.Abstractions.DownloadFileStatus.CANCELED)
                        {
                            cancelledInOs = true;
                            
                        }
                        // A failed file does not stop the others; the end then reports the failure.
                        downloadFailed |= file.Status == Plugin.DownloadManager.Abstractions.DownloadFileStatus.FAILED;
                    });

                    if (cancelledInOs)
                    {
                        Close();
                        break;
                    }
                    // Aborts everything the manager is still downloading, including the current
                    // file. The panel was already hidden by OnCancelClicked.
                    if (cancelFlag) //user cancelled
                    {
                        downloadManager.AbortAll();
                        break;
                    }
                }

                // Cancellation returns without changing the status text.
                if (cancelledInOs ||cancelFlag)
                {
                    return false;
                }

                // Both bars go back to zero here, and the button is relabelled for dismissal.
                Device.BeginInvokeOnMainThread(() =>
                {
                    downloadStatus.Text = downloadFailed
                        ? "Download failed!" + Environment.NewLine + Environment.NewLine + "Please try again later."
                        : "Download completed!" + Environment.NewLine + Environment.NewLine + "Files are available in 'Audio'";
                    btnCancel.Text = "OK";
                    fileDownloadProgress.Progress = 0;
                    downloadProgress.Progress = 0;
                });

                return !downloadFailed;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Queued, running and paused files count as active, so polling keeps waiting on a paused
        /// download. A null file and any status not listed count as finished.
        /// </summary>
        private bool IsDownloading(Plugin.DownloadManager.Abstractions.IDownloadFile file)
        {
            if (file == null) return false;
            switch (file.Status)
            {
                case Plugin.DownloadManager.Abstractions.DownloadFileStatus.INITIALIZED:
                case Plugin.DownloadManager.Abstractions.DownloadFileStatus.PENDING:
                case Plugin.DownloadManager.Abstractions.DownloadFileStatus.RUNNING:
                case Plugin.DownloadManager.Abstractions.DownloadFileStatus.PAUSED:
                    return true;

                case Plugin.DownloadManager.Abstractions.DownloadFileStatus.COMPLETED:
                case Plugin.DownloadManager.Abstractions.DownloadFileStatus.CANCELED:
                case Plugin.DownloadManager.Abstractions.DownloadFileStatus.FAILED:
                    return false;
            }

            return false;
        }
    }
}

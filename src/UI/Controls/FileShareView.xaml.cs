/*
 * Downloads a file from a link into one fixed cache path and hands it to ShareManager, showing
 * progress in an overlay. ShareFile shows the overlay, resets the shared progress, attaches the
 * WebClient callbacks and starts the asynchronous download. DownloadProgressCallback and
 * DownloadCompletedCallback then report back, posting every UI change to the main thread. The
 * client, path and last progress are static, so all instances share them, and each constructor
 * call replaces the client. The cancel button stops a busy download and hides the overlay.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrabeTor.Modules;

namespace DrabeTor.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileShareView : ContentView
    {
        /// <summary>
        /// Every share downloads to this same name, so each download replaces the previous one's
        /// file.
        /// </summary>
        static string tempFileName = "syvemex_audio.mp3";
        static string filePath;
        static WebClient client;

        /// <summary>
        /// Last percentage drawn, used to skip repeated progress events.
        /// </summary>
        static int progress = 0;

        public FileShareView()
        {
            InitializeComponent();

            client = new WebClient();
            client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0)");

            filePath = Path.Combine(FileSystem.CacheDirectory, tempFileName);
        }

        void InitializeUI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                downloadProgress.Progress = 0;
                downloadStatus.Text = "Preparing to share...";
                btnShareCancel.Text = "Cancel";
            });
        }

        public async void ShareFile(string downloadLink)
        {
            InitializeUI();

            FileShareContentView.IsVisible = true;

            progress = 0;

            Uri downloadUri = new Uri(downloadLink);

            // Removing before adding leaves each handler attached once, so calling ShareFile again
            // on the same client does not run the callbacks twice.
            client.DownloadFileCompleted -= new AsyncCompletedEventHandler(DownloadCompletedCallback);
            client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(DownloadProgressCallback);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompletedCallback);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);

            // Removes the previous share's file before the new download writes to the same path.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            //download file for sharing
            client.DownloadFileAsync(downloadUri, filePath);
        }

        public void Close()
        {
            FileShareContentView.IsVisible = false;
        }

        async void OnCancelClicked(object sender, EventArgs args)
        {
            // Only a running download is cancelled, and its completion callback then arrives with
            // Cancelled set.
            if (client.IsBusy)
            {
                client.CancelAsync();
            }

            Close();
        }

        void DownloadProgressCallback(Object sender, DownloadProgressChangedEventArgs e)
        {
            // WebClient can raise several events at the same percentage. Only a change redraws: a
            // second 42 is skipped, while 43 sets the bar to 0.43.
            if(progress != e.ProgressPercentage)
            {
                progress = e.ProgressPercentage;

                Device.BeginInvokeOnMainThread(() =>
                {
                    downloadProgress.Progress = e.ProgressPercentage / 100d;
                });
            }
        }

        void DownloadCompletedCallback(Object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled share was closed by OnCancelClicked; its partial file is not shared.
            if(e.Cancelled)
            {
                return;
            }

            if(e.Error != null)
            {
                string errorMessage;

                // Takes the inner exception's message when there is one, otherwise the outer
                // exception's message.
                if(e.Error.InnerException != null)
                {
                    errorMessage = e.Error.InnerException.Message;
                }
                else
                {
                    errorMessage = e.Error.Message;
                }

                Console.WriteLine("Download Error!!!");
                Console.WriteLine(errorMessage);

                //display error and close button
                Device.BeginInvokeOnMainThread(() =>
                {
                    downloadStatus.Text = "Problem occured (" + errorMessage + ")" + Environment.NewLine + "Failed to share...";
                    // The button now reads Close. Because the client is no longer busy,
                    // OnCancelClicked only hides the overlay.
                    btnShareCancel.Text = "Close";
                });
            }
            else
            {
                Console.WriteLine("Download Completed!!!");

                //display progress
                Device.BeginInvokeOnMainThread(() =>
                {
                    downloadStatus.Text = "Sharing file...";
                });

                //get file & share
                ShareManager.ShareAsFile(filePath);

                //hide share layout
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Runs after the ShareAsFile call has returned.
                    FileShareContentView.IsVisible = false;
                });
            }
        }
    }
}

using System.IO;
using System.Linq;
using DrabeTor.Core;
using DrabeTor.Modules;
using DrabeTor.UI;
using Stubs;
using Xamarin.Essentials;
using Xunit;

namespace DrabeTor.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Where a download of Morning Devotions is expected to leave psalm-23.wav and
        /// psalm-91.wav; tests check this folder's files and whether it still exists.
        /// </summary>
        private static readonly string Downloads = Path.Combine(TestPhone.DeviceDir, "Audio", "English", "Morning Devotions");

        private static void OpenArchive()
        {
            TestPhone.Home();
            Host.Tap("btnAudio");
            Host.WaitFor(() => Host.Visible is AudiosPage && Host.Rows().Count > 0);
        }

        /// <summary>
        /// nth picks among rows of the same name: 1 is the online folder, 2 the downloaded copy
        /// listed after the online ones.
        /// </summary>
        private static void OpenFolder(string folder, int nth = 1)
        {
            Host.Row(folder, nth);
            Host.WaitFor(() => Host.Visible is AudiosPlayerPage && Host.Rows().Count > 0);
        }

        /// <summary>
        /// Leaves the test on the archive page with three rows, the two online folders plus the
        /// downloaded copy, after dismissing the completion panel with btnCancel.
        /// </summary>
        private static void DownloadMorningDevotions()
        {
            OpenArchive();
            OpenFolder("Morning Devotions");
            Host.WaitFor(() => Host.IsShown("btnDownload"));
            Host.Tap("btnDownload");
            TestPhone.WaitToSee("dialog 'Confirm download?': 2 files will be downloaded");
            Host.Answer("Yes");
            Host.WaitFor(() => Host.Texts().Contains("Download completed!\n\nFiles are available in 'Audio'"));
            Host.Tap("btnCancel");
            Host.Back();
            Host.WaitFor(() => Host.Visible is AudiosPage && Host.Rows().Count == 3);
        }

        [Fact]
        public void TheArchiveListsTheLanguagesFoldersAndAFolderOpensItsFiles()
        {
            OpenArchive();
            Assert.Equal(new[] { "Morning Devotions", "Sermons" }, Host.Rows());
            OpenFolder("Sermons");
            Assert.Equal("English - Live | Sermons", Host.Visible.Title);
            Assert.Equal(new[] { "The Good Shepherd" }, Host.Rows());
            // Sermons, with its one file, offers no download-all button, while Morning Devotions
            // does.
            Assert.False(Host.IsShown("btnDownload"));
        }

        [Fact]
        public void OfflineTheArchiveSaysSo()
        {
            TestPhone.Home();
            // Airplane mode makes the Connectivity stub report NetworkAccess.None before the
            // archive opens, so it must show the no-internet message and no rows.
            Connectivity.AirplaneMode = true;
            Host.Tap("btnAudio");
            Host.WaitFor(() => Host.Texts().Contains(Constants.ERROR_ICON + Constants.NO_INTERNET_ICON + "Cannot load the songs\nas there is no internet connectivity."));
            Assert.Empty(Host.Rows());
        }

        [Fact]
        public void AFilePlaysPausesResumesSeeksAndAnotherTakesOver()
        {
            OpenArchive();
            OpenFolder("Morning Devotions");
            Host.Row("Psalm 23");
            Host.WaitFor(() => Host.Text("lblStatus") == "Playing..." && Host.Text("lblTitle") == "Psalm 23");
            TestPhone.WaitToSee("notification #");
            Assert.Contains("Audio: Playing audio stream: Morning Devotions/Psalm 23", NotificationShade.Showing);

            // Tapping the row of the file already playing toggles it: first to Paused, then back
            // to Playing.
            Host.Row("Psalm 23");
            Host.WaitFor(() => Host.Text("lblStatus") == "Paused");
            Host.Row("Psalm 23");
            Host.WaitFor(() => Host.Text("lblStatus") == "Playing...");

            // The file lasts ten seconds, so sliding to 80 must land at 00:08: the bar's value is
            // read as a share out of 100 of the length.
            Host.Slide("sliderBar", 80);
            Host.WaitFor(() => Host.Text("lblDescription") == "00:08 / 00:10", 2);

            Host.Row("Psalm 91");
            Host.WaitFor(() => Host.Text("lblTitle") == "Psalm 91" && Host.Text("lblStatus") == "Playing...");
            var files = ((AudiosPlayerPage)Host.Visible).files;
            // Starting Psalm 91 must clear Psalm 23's flag, so only one file is marked playing.
            Assert.Equal(new[] { false, true }, files.Select(f => f.IsPlaying));

            Host.Back();
            // After No is answered to the prompt that leaving raises, the archive must show with
            // nothing playing.
            Host.Answer("No");
            Host.WaitFor(() => Host.Visible is AudiosPage && !AudioManager.IsPlaying());
        }

        [Fact]
        public void TheShareSheetSharesTheLinkAndTheDownloadedFile()
        {
            OpenArchive();
            OpenFolder("Morning Devotions");
            Host.Row("Psalm 91");
            Host.Tap("Share");
            TestPhone.WaitToSee("action sheet 'Found this content useful?': [Share content as link] [Share content as file] [Share this app] [Support us]");
            Host.Answer("Share content as link");
            // The link is the server media address, with the space in the folder name escaped as
            // %20.
            TestPhone.WaitToSee(Config.URL_MEDIA + "english/Morning%20Devotions/psalm-91.wav");

            Host.Tap("Share");
            Host.Answer("Share content as file");
            // The shared file's name ends in _audio.mp3, yet it must have the same byte count as
            // the server's WAV, as printed by the Share stub.
            TestPhone.WaitToSee("_audio.mp3 (" + new FileInfo(Path.Combine(BackEnd.DataFolder, "media/english/Morning Devotions/psalm-91.wav")).Length + " bytes)");
        }

        [Fact]
        public void DownloadAllKeepsTheFolderOnTheDeviceWhereItPlaysOffline()
        {
            DownloadMorningDevotions();
            // The device copies keep the server's names, WAV extension included, while the
            // downloaded folder's rows show them without it.
            Assert.Equal(new[] { "psalm-23.wav", "psalm-91.wav" }, Directory.GetFiles(Downloads).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(new[] { "Morning Devotions", "Sermons", "Morning Devotions" }, Host.Rows());

            OpenFolder("Morning Devotions", 2);
            Assert.Equal(new[] { "psalm-23", "psalm-91" }, Host.Rows());
            Assert.False(Host.IsShown("btnDownload"));
            // Going offline only after opening the downloaded folder shows playback needs no
            // network; the share sheet then drops the link choice and shares the device file
            // itself.
            Connectivity.AirplaneMode = true;
            Host.Row("psalm-91");
            Host.WaitFor(() => Host.Text("lblStatus") == "Playing...");
            Host.Tap("Share");
            TestPhone.WaitToSee("action sheet 'Found this content useful?': [Share content as file] [Share this app] [Support us]");
            Host.Answer("Share content as file");
            TestPhone.WaitToSee("file " + Path.Combine(Downloads, "psalm-91.wav"));
        }

        [Fact]
        public void AFileThatFailsToDownloadIsReportedAndTheOthersAreKept()
        {
            var missing = Path.Combine(BackEnd.DataFolder, "media/english/Morning Devotions/psalm-91.wav");
            // With psalm-91.wav moved away the server answers 404 for it, and the stub's download
            // throws on that status before creating a file, so only psalm-23.wav reaches the
            // device.
            File.Move(missing, missing + ".away");
            try
            {
                OpenArchive();
                OpenFolder("Morning Devotions");
                Host.WaitFor(() => Host.IsShown("btnDownload"));
                Host.Tap("btnDownload");
                Host.Answer("Yes");
                Host.WaitFor(() => Host.Texts().Contains("Download failed!\n\nPlease try again later."));
                Host.Tap("btnCancel");
                Assert.True(Host.IsShown("btnDownload"));
                Assert.Equal(new[] { "psalm-23.wav" }, Directory.GetFiles(Downloads).Select(Path.GetFileName));
            }
            finally
            {
                // Puts the server file back even when an assertion fails, since other tests
                // download it too.
                File.Move(missing + ".away", missing);
            }
        }

        [Fact]
        public void DownloadedFilesAndFoldersAreDeletedOnceConfirmed()
        {
            DownloadMorningDevotions();
            OpenFolder("Morning Devotions", 2);
            Host.RowAction("psalm-23", "Delete");
            Host.Answer("Yes");
            // Deleting one file removes only its row and file; deleting the last one removes the
            // folder itself, as the next wait checks.
            Host.WaitFor(() => Host.Rows().SequenceEqual(new[] { "psalm-91" }));
            Assert.Equal(new[] { "psalm-91.wav" }, Directory.GetFiles(Downloads).Select(Path.GetFileName));
            Host.RowAction("psalm-91", "Delete");
            Host.Answer("Yes");
            Host.WaitFor(() => !Directory.Exists(Downloads));

            DownloadMorningDevotions();
            Host.RowAction("Morning Devotions", "Delete", 2);
            // No must keep the folder; only Yes deletes it and drops the archive back to its two
            // online rows.
            Host.Answer("No");
            Assert.True(Directory.Exists(Downloads));
            Host.RowAction("Morning Devotions", "Delete", 2);
            Host.Answer("Yes");
            Host.WaitFor(() => Host.Rows().Count == 2 && !Directory.Exists(Downloads));
        }

        [Fact]
        public void OneFileDownloadsAloneAndACancelStopsDownloadAll()
        {
            OpenArchive();
            OpenFolder("Sermons");
            Host.RowAction("The Good Shepherd", "Download");
            Host.Answer("Yes");
            Host.WaitFor(() => File.Exists(Path.Combine(TestPhone.DeviceDir, "Audio", "English", "Sermons", "the-good-shepherd.wav"))
                && Host.Texts().Contains("Download completed!\n\nFiles are available in 'Audio'"));
            Host.Tap("btnCancel");

            Host.Back();
            OpenFolder("Morning Devotions");
            Host.WaitFor(() => Host.IsShown("btnDownload"));
            Host.Tap("btnDownload");
            Host.Answer("Yes");
            Host.Tap("btnCancel");
            Host.WaitFor(() => !Host.IsShown("DownloaderContentView"));
            // Gives any transfer still running after the cancel time to write psalm-91.wav, so its
            // absence shows the cancel stopped it; psalm-23.wav is not checked, as it may finish
            // before the cancel.
            System.Threading.Thread.Sleep(1500);
            Assert.False(File.Exists(Path.Combine(Downloads, "psalm-91.wav")));
            Assert.True(Host.IsShown("btnDownload"));
        }
    }
}

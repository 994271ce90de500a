/*
 * Shows the audio files of one directory and plays the tapped file through the static
 * AudioManager. Downloaded folders are read from device storage; other folders are fetched from
 * the language's audio archive on the server. The constructor wires the toolbar, the download
 * button and the seek slider, registers callbacks through which AudioManager pushes progress
 * percent, time text and status, and leaves loading to the Appearing event. Media_Play_Actions and
 * Media_Stop_Actions keep the play/stop icon, the file's IsPlaying flag and the notification in
 * step with each play, pause, resume or stop. The static ignoreSeekbarUpdate flag lets a user's
 * drag win over incoming progress updates, and the static selectedFile outlives each page
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DrabeTor.Core;
using DrabeTor.Modules;
using DrabeTor.UI.Converters;
using Xamarin.Forms;

namespace DrabeTor.UI
{
    [DesignTimeVisible(false)]
    public partial class AudiosPlayerPage : ContentPage
    {
        /// <summary>
        /// Set by LoadUserSettings only when a language key is stored; supplies the display title,
        /// the archive link and the language title used by nearly every member below.
        /// </summary>
        private LanguageModel userLanguage;
        /// <summary>
        /// The folder this page shows: its FileName is both the server path segment and the local
        /// download folder name, and its IsOfflineResource flag picks device storage over the
        /// server.
        /// </summary>
        private FileModel rootDirectory;

        /// <summary>
        /// Bound through BindingContext = this; LoadArchive refills this same instance so the list
        /// view keeps observing it.
        /// </summary>
        public ObservableCollection<FileModel> files { get; private set; }

        /// <summary>
        /// True while the user drags the slider or while UpdateSlider is setting the value itself;
        /// progress updates are dropped while it holds. Static, so every instance of this page
        /// shares it.
        /// </summary>
        public static bool ignoreSeekbarUpdate;
        /// <summary>
        /// The file loaded into the player, or null before the first tap. Being static, it survives
        /// navigation away, so a file chosen on an earlier visit is still compared by FileName on
        /// the next.
        /// </summary>
        static FileModel selectedFile;

        /// <summary>
        /// Built in code so ToggleShareButton can add it to ToolbarItems and remove it again.
        /// </summary>
        private ToolbarItem btnShare;

        public AudiosPlayerPage(FileModel rootDirectory)
        {
            InitializeComponent();

            this.rootDirectory = rootDirectory;

            // Must run before the Title line below, which reads userLanguage.
            LoadUserSettings();
            NotificationManager.Initialize();

            // Created before BindingContext is set so bindings to files find a live collection.
            files = new ObservableCollection<FileModel>();
            BindingContext = this;

            Title = userLanguage.GetDisplayTitle + " | " + rootDirectory.Title;
            btnShare = new ToolbarItem()
            {
                Text = "Share",
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };
            btnShare.Clicked += OnShareClicked;
            btnDownload.Clicked += OnDownloadClicked;

            // The player, share and download controls stay hidden until a file plays or Appearing
            // finds files still to download.
            PlayerView.IsVisible = false;
            ToggleShareButton(false);
            ToggleDownloadButton(false);

            sliderBar.DragStarted += SliderBar_DragStarted;
            sliderBar.DragCompleted += SliderBar_DragCompleted;
            sliderBar.ValueChanged += SliderBar_OnValueChanged;

            // AudioManager is static; registering these callbacks points its progress, time and
            // status updates at this instance's controls.
            AudioManager.Refresh();
            AudioManager.SetSliderUpdateCallback(UpdateSlider);
            AudioManager.SetTimeUpdateCallback(UpdateTime);
            AudioManager.SetStatusUpdateCallback(UpdateStatus);

            // Loading is deferred to Appearing, so the archive is read again each time the page
            // appears.
            Appearing += AudioPage_AppearingAsync;
        }

        /// <summary>
        /// Reads the language model only when the plain language key holds a non-empty string;
        /// otherwise userLanguage keeps its current value, which is null on a new page.
        /// </summary>
        private void LoadUserSettings()
        {
            if (!string.IsNullOrEmpty(Utils.GetPropData<string>(Constants.PROP_KEY_LANGUAGE)))
            {
                userLanguage = Utils.GetPropData<LanguageModel>(Constants.PROP_KEY_LANGUAGE_MODEL);
            }
        }

        /// <summary>
        /// A language supports audio only when its AudioArchiveLink is non-empty. The answer is
        /// returned at once, while swapping the not-supported label and the audio view is queued to
        /// the main thread.
        /// </summary>
        private bool CheckIfSupported()
        {
            if (!string.IsNullOrEmpty(userLanguage.AudioArchiveLink))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblNotSupported.IsVisible = false;
                    viewAudio.IsVisible = true;
                });
                return true;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblNotSupported.Text = "'Audio' feature is not supported" + Environment.NewLine + " in the selected language (" + userLanguage.Title + ").";
                    lblNotSupported.IsVisible = true;

                    viewAudio.IsVisible = false;
                });

                return false;
            }
        }

        /// <summary>
        /// After loading, the download button appears only if the folder allows whole-directory
        /// download, the list is not empty and CheckFilesToDownload still reports at least one file
        /// missing from the device.
        /// </summary>
        private async void AudioPage_AppearingAsync(object sender, EventArgs e)
        {
            await LoadArchive();

            if (rootDirectory.AllowDirDownload && files.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    downloaderControl.Init(userLanguage.Title);
                    var filesToDownload = downloaderControl.CheckFilesToDownload(files.ToList(), rootDirectory.FileName);
                    if (filesToDownload.Count > 0)
                    {
                        ToggleDownloadButton(true);
                    }
                });
            }
        }

        /// <summary>
        /// Shows the spinner, hides any earlier error, picks the source, then replaces the list
        /// contents. Any exception becomes the error label text and a false return, and finally
        /// always hides the spinner. An unsupported language returns true without touching the
        /// list.
        /// </summary>
        private async Task<bool> LoadArchive()
        {
            try
            {
                ToggleLoading(true);
                ToggleError(false);

                List<FileModel> result;
                // A downloaded folder is read from the device, so it plays without internet.
                if (rootDirectory.IsOfflineResource)
                {
                    result = DirectoryBrowser.GetDownloadedFiles(rootDirectory.FileName);
                }
                else
                {
                    // Checked before language support, so a device without a connection reports
                    // missing internet even for a language that has no audio.
                    if (!Utils.IsNetworkAvailable())
                    {
                        throw new Exception($"{Constants.NO_INTERNET_ICON}Cannot load the songs\nas there is no internet connectivity.");
                    }
                    if (!CheckIfSupported())
                    {
                        return true;
                    }
                    // The request path is the archive link, a slash and the folder name; a null
                    // result is turned into an exception so the catch shows the retry message.
                    result = await new ArchiveManager().FetchFilesFromServerAsync(false, userLanguage.AudioArchiveLink + "/" + rootDirectory.FileName)
                        ?? throw new Exception("Failed to load the audio files.\nPlease try again later.");
                }

                // Clearing and re-adding fires collection-change events on the bound instance
                // instead of replacing it.
                files.Clear();
                result.ForEach(files.Add);
                return true;
            }
            catch (Exception ex)
            {
                ToggleError(true, ex.Message);
                return false;
            }
            finally
            {
                ToggleLoading(false);
            }
        }

        private void ToggleLoading(bool isRunning)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = isRunning;
                activityIndicator.IsRunning = isRunning;
            });
        }

        /// <summary>
        /// The icon is prefixed even when hiding; the text only shows when show is true.
        /// </summary>
        private void ToggleError(bool show, string message = "")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblError.Text = Constants.ERROR_ICON + message;
                lblError.IsVisible = show;
            });
        }

        /// <summary>
        /// Tapping the loaded file again goes through OnPlayClicked to pause, resume or replay it.
        /// Tapping another file stops audio that is playing, clears the old highlight and plays the
        /// new one. Files are matched by FileName because selectedFile may come from an earlier
        /// list.
        /// </summary>
        async void OnFileSelected(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            FileModel item = (FileModel)e.Item;
            if (selectedFile != null)
            {
                if (selectedFile.FileName.Equals(item.FileName))
                {
                    OnPlayClicked(this, null);
                }
                else
                {
                    if (AudioManager.IsPlaying())
                    {
                        Media_Stop();
                        // Blocks the calling thread for 100 ms after stopping, before the next
                        // file's media is set.
                        Task.Delay(100).Wait();
                    }
                    selectedFile.IsSelected = false;
                    selectedFile = item;
                    Media_Play();
                }
            }
            else
            {
                selectedFile = item;
                Media_Play();
            }
        }

        /// <summary>
        /// Paused is checked before playing, so a paused stream resumes from its position; when
        /// neither holds, the selected file is loaded and played from the start.
        /// </summary>
        async void OnPlayClicked(object sender, EventArgs args)
        {
            if (AudioManager.IsPaused())
            {
                Media_Resume();
            }
            else if (AudioManager.IsPlaying())
            {
                Media_Pause();
            }
            else
            {
                Media_Play();
            }
        }

        async void OnShareClicked(object sender, EventArgs args)
        {
            if (selectedFile != null)
            {
                DisplayShareOptions();
            }
        }

        /// <summary>
        /// The Contains checks mean the item is never added twice or removed when absent, so
        /// callers can toggle without tracking its state.
        /// </summary>
        private void ToggleShareButton(bool isVisible)
        {
            if (isVisible)
            {
                if (!ToolbarItems.Contains(btnShare))
                {
                    ToolbarItems.Add(btnShare);
                }
            }
            else
            {
                if (ToolbarItems.Contains(btnShare))
                {
                    ToolbarItems.Remove(btnShare);
                }
            }
        }

        /// <summary>
        /// Re-checks which files are missing locally, since some may have been downloaded after the
        /// button appeared. Each missing file is keyed by its escaped server URL, so file names
        /// within the folder must be distinct for Dictionary.Add. The button stays visible only
        /// when TriggerDownload reports failure.
        /// </summary>
        async void OnDownloadClicked(object sender, EventArgs args)
        {
            if (files.Count > 0)
            {
                downloaderControl.Init(userLanguage.Title);
                var filesToDownload = downloaderControl.CheckFilesToDownload(files.ToList(), rootDirectory.FileName);
                if (filesToDownload.Count == 0)
                {
                    await DisplayAlert("Nothing to download", "There are no new files available to download", "OK");
                    ToggleDownloadButton(false);
                    return;
                }

                Dictionary<string, FileModel> filesWithUrl = new Dictionary<string, FileModel>();

                var answer = await DisplayAlert("Confirm download?", $"{filesToDownload.Count} files will be downloaded", "Yes", "No");
                if (answer)
                {
                    foreach (var fm in filesToDownload)
                    {
                        filesWithUrl.Add(GetAudioLink(true, fm.FileName), fm);
                    }

                    var result = await downloaderControl.TriggerDownload(filesWithUrl, rootDirectory.FileName);
                    ToggleDownloadButton(!result);
                }
            }
        }

        /// <summary>
        /// Same flow as OnDownloadClicked for a one-item list; the loop adds whatever
        /// CheckFilesToDownload returns for it. Download button visibility is left unchanged here.
        /// </summary>
        async void DownloadSingleFile(FileModel fileToDownload)
        {
            downloaderControl.Init(userLanguage.Title);
            var filesToDownload = downloaderControl.CheckFilesToDownload(new List<FileModel>() { fileToDownload}, rootDirectory.FileName);
            if (filesToDownload.Count == 0)
            {
                await DisplayAlert("Already downloaded", "This file is already downloaded", "OK");
                return;
            }

            Dictionary<string, FileModel> filesWithUrl = new Dictionary<string, FileModel>();

            var answer = await DisplayAlert("Confirm download?", $"Do you want to download '{fileToDownload.Title}'?", "Yes", "No");
            if (answer)
            {
                foreach (var fm in filesToDownload)
                {
                    filesWithUrl.Add(GetAudioLink(true, fm.FileName), fm);
                }

                await downloaderControl.TriggerDownload(filesWithUrl, rootDirectory.FileName);
            }
        }

        private void ToggleDownloadButton(bool isVisible)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnDownload.IsVisible = isVisible;
            });
        }

        /// <summary>
        /// AudioManager errors are only logged; the stop actions still run so the UI shows stopped.
        /// </summary>
        void Media_Stop()
        {
            try
            {
                AudioManager.Stop();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }
            Media_Stop_Actions();
        }

        /// <summary>
        /// Like Media_Stop, the UI switches to its stopped look even though the stream is only
        /// paused.
        /// </summary>
        void Media_Pause()
        {
            try
            {
                AudioManager.Pause();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }
            Media_Stop_Actions();
        }

        /// <summary>
        /// Requires selectedFile to be set. Downloaded files play from their local FileName with
        /// true as the second argument; streamed files play from the unescaped URL built by
        /// GetAudioLink. Any failure hides the player and share button again and resets the UI to
        /// stopped.
        /// </summary>
        void Media_Play()
        {
            try
            {
                PlayerView.IsVisible = true;
                ToggleShareButton(true);

                if (selectedFile.IsOfflineResource)
                {
                    AudioManager.SetMedia(selectedFile.FileName, true);
                }
                else
                {
                    AudioManager.SetMedia(GetAudioLink(), false);
                }

                AudioManager.Play();

                Media_Play_Actions();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
                PlayerView.IsVisible = false;
                ToggleShareButton(false);
                Media_Stop_Actions();
            }
        }

        /// <summary>
        /// Calls Play without SetMedia, so the stream already loaded continues.
        /// </summary>
        void Media_Resume()
        {
            AudioManager.Play();
            Media_Play_Actions();
        }

        /// <summary>
        /// The description is blanked until the first UpdateTime callback fills it with time text.
        /// </summary>
        void Media_Play_Actions()
        {
            selectedFile.IsSelected = true;
            btnPlayStop.Source = "stop.png";
            selectedFile.IsPlaying = true;

            lblTitle.Text = selectedFile.Title;
            lblDescription.Text = "";

            NotificationManager.ShowNotification("Audio", "Playing audio stream: " + rootDirectory.Title + "/" + selectedFile.Title);
        }

        /// <summary>
        /// IsSelected is left set, so a stopped file stays highlighted.
        /// </summary>
        void Media_Stop_Actions()
        {
            btnPlayStop.Source = "play.png";
            selectedFile.IsPlaying = false;
            NotificationManager.ClearNotifications();
        }

        /// <summary>
        /// Joins Config.URL_MEDIA, the archive link, the folder and a file name, which defaults to
        /// the selected file when filename is null. With encode set, Uri.EscapeUriString escapes
        /// characters such as spaces, so 'my song.mp3' becomes 'my%20song.mp3' while slashes stay.
        /// Download keys and shared links use the escaped form; playback and file sharing use the
        /// raw one.
        /// </summary>
        string GetAudioLink(bool encode = false, string filename = null)
        {
            string mediaLink = Config.URL_MEDIA;
            mediaLink += $"{userLanguage.AudioArchiveLink}/{rootDirectory.FileName}/{filename ?? selectedFile.FileName}";

            if (encode)
                mediaLink = Uri.EscapeUriString(mediaLink);

            return mediaLink;
        }

        /// <summary>
        /// Called by AudioManager with playback progress in percent. The flag is checked before
        /// queueing and again on the main thread, and is held true while the value is set so the
        /// change counts as the code's own and not the user's.
        /// </summary>
        private void UpdateSlider(int percent)
        {
            if (ignoreSeekbarUpdate)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // A drag may have begun since this update was queued; the thumb is then the user's.
                if (ignoreSeekbarUpdate)
                {
                    return;
                }

                ignoreSeekbarUpdate = true;

                sliderBar.Value = percent;

                ignoreSeekbarUpdate = false;
            });

            Console.WriteLine("Percent: " + percent);
        }

        void SliderBar_OnValueChanged(object sender, ValueChangedEventArgs args)
        {
        }

        /// <summary>
        /// Seeks only while playing, passing the slider value as the percent; a drag while stopped
        /// just moves the thumb. Clearing the flag hands the slider back to progress updates.
        /// </summary>
        void SliderBar_DragCompleted(object sender, EventArgs e)
        {
            double percent = sliderBar.Value;

            if (AudioManager.IsPlaying())
            {
                AudioManager.SetSeek(percent);
                Console.WriteLine("Slider seek percent: " + percent);
            }
            ignoreSeekbarUpdate = false;
            Console.WriteLine("Slider SliderBar_DragCompleted");
        }

        /// <summary>
        /// Set first so progress updates that arrive during the drag cannot snap the thumb back.
        /// </summary>
        void SliderBar_DragStarted(object sender, EventArgs e)
        {
            ignoreSeekbarUpdate = true;
            Console.WriteLine("Slider SliderBar_DragStarted");
        }

        /// <summary>
        /// A stopped status resets the play button only when the slider sits at its maximum, which
        /// marks the end of the track. The int casts compare whole values: with a maximum of 100, a
        /// value of 99.6 becomes 99 and does not match.
        /// </summary>
        private void UpdateStatus(string status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblStatus.Text = status;

                if (status.Equals(AudioManager.EVENT_STOPPED) && (int)sliderBar.Value == (int)sliderBar.Maximum)
                {
                    Media_Stop_Actions();
                }
            });
        }

        private void UpdateTime(string time)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblDescription.Text = time;
            });
        }

        /// <summary>
        /// Stops playback whenever the page stops being shown, if AudioManager reports playing.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (AudioManager.IsPlaying())
            {
                Media_Stop();
            }
        }

        /// <summary>
        /// Downloaded files get no link option because they are shared from device storage. The
        /// chosen label is matched by string equality; Cancel returns its own text, which matches
        /// no branch, and a dismissed sheet gives null, so neither does anything.
        /// </summary>
        private async void DisplayShareOptions()
        {
            string cancel = "Cancel";
            string shareAsOptions = "Found this content useful?";
            string shareLink = "Share content as link";
            string shareFile = "Share content as file";
            string shareApp = "Share this app";
            string supportUs = "Support us";

            string actionType = null;
            if (selectedFile.IsOfflineResource)
            {
                actionType = await DisplayActionSheet(shareAsOptions, cancel, null, shareFile, shareApp, supportUs);
            }
            else
            {
                actionType = await DisplayActionSheet(shareAsOptions, cancel, null, shareLink, shareFile, shareApp, supportUs);
            }

            if (actionType != null)
            {
                if (actionType.Equals(shareLink))
                {
                    ShareManager.ShareAsAudioLink(GetAudioLink(true));
                }
                else if (actionType.Equals(shareFile))
                {
                    if (selectedFile.IsOfflineResource)
                    {
                        ShareManager.ShareAsFile(selectedFile.FileName);
                    }
                    else
                    {
                        // A streamed file goes to fileShareControl with its unescaped URL.
                        fileShareControl.ShareFile(GetAudioLink());
                    }
                }
                else if (actionType.Equals(shareApp))
                {
                    ShareManager.ShareAsMessage();
                }
                else if (actionType.Equals(supportUs))
                {
                    ShareManager.Contribute();
                }
            }
        }

        /// <summary>
        /// Runs for each list cell as its item is bound or recycled. Clearing ContextActions first
        /// keeps menus from piling up on a reused cell. Local files get Delete and remote files get
        /// Download, each with the item as CommandParameter.
        /// </summary>
        private void OnListViewBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
            {
                return;
            }

            var viewCell = (ViewCell)sender;
            var item = viewCell.BindingContext as FileModel;

            viewCell.ContextActions.Clear();

            if (item != null)
            {
                if (item.IsOfflineResource)
                {
                    var deleteMenu = new MenuItem()
                    {
                        Text = "Delete",
                        IsDestructive = true,
                        CommandParameter = item
                    };
                    deleteMenu.Clicked += DeleteMenu_Clicked;
                    viewCell.ContextActions.Add(deleteMenu);
                }
                else
                {
                    var downloadMenu = new MenuItem()
                    {
                        Text = "Download",
                        CommandParameter = item
                    };
                    downloadMenu.Clicked += DownloadFileMenu_Clicked;
                    viewCell.ContextActions.Add(downloadMenu);
                }
            }
        }

        private async void DownloadFileMenu_Clicked(object sender, EventArgs e)
        {
            var file = (FileModel)((MenuItem)sender).CommandParameter;
            DownloadSingleFile(file);
        }

        /// <summary>
        /// If the file being deleted is the one loaded in the player, playback stops and the player
        /// hides before confirming, even if the user then answers No. The Count check runs before
        /// removal, so deleting the last listed file also removes its folder from the device.
        /// </summary>
        private async void DeleteMenu_Clicked(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            FileModel file = (FileModel)menuItem.CommandParameter;

            if (selectedFile != null && selectedFile.FileName.Equals(file.FileName))
            {
                Media_Stop();
                Device.BeginInvokeOnMainThread(() =>
                {
                    PlayerView.IsVisible = false;
                    ToggleShareButton(false);
                });
            }

            bool answer = await DisplayAlert("Deletion Warning!", $"Are you sure to permanently delete '{file.Title}'?", "Yes", "No");
            if (answer)
            {
                if (await DirectoryBrowser.DeleteFile(file.FileName))
                {
                    if (files.Count == 1)
                    {
                        await DirectoryBrowser.DeleteDirectory(rootDirectory.FileName);
                    }
                    files.Remove(file);
                }
                else
                {
                    await DisplayAlert("Failed to delete!", "Problem occurred in deleting this file", "OK");
                }
            }
        }

        /// <summary>
        /// Returning true consumes the press while the question is asked on the main thread. Yes
        /// starts the Android home screen as a new task, sending the app to the background with
        /// audio still playing; No stops playback and pops the page. Otherwise false lets default
        /// back navigation proceed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (AudioManager.IsPlaying() && !AudioManager.IsPaused())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer = await DisplayAlert("Minimize the app?", "This will continue playing in background.", "Yes", "No");
                    if (answer)
                    {
                        var intent = new Android.Content.Intent(Android.Content.Intent.ActionMain);
                        intent.AddCategory(Android.Content.Intent.CategoryHome);
                        intent.SetFlags(Android.Content.ActivityFlags.NewTask);
                        Android.App.Application.Context.StartActivity(intent);
                    }
                    else
                    {
                        Media_Stop();

                        base.OnBackButtonPressed();
                        await Navigation.PopAsync();
                    }
                });

                return true;
            }
            else
            {
                base.OnBackButtonPressed();
                return false;
            }
        }
    }
}

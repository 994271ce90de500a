/*
 * Shows the audio files for the user's saved language. Each time the page appears, it checks
 * connectivity and whether the language has an audio archive link, then fetches the server
 * listing, appends the locally downloaded folders and rebinds the list. Tapping an entry opens a
 * player page for it. Downloaded entries get a Delete context action that removes their folder
 * after confirmation. userLanguage is read once in the constructor and used by every later step,
 * and UI changes are posted to the main thread because loading runs asynchronously.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Essentials;
using DrabeTor.Modules;

namespace DrabeTor.UI
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class AudiosPage : ContentPage
    {
        //Binding Objects
        public ObservableCollection<FileModel> files { get; private set; }

        //Class Variables
        private LanguageModel userLanguage;
        public AudiosPage()
		{
			InitializeComponent();

            // LoadUserSettings must run before Title is set, because the title is read from
            // userLanguage.
            LoadUserSettings();
            NotificationManager.Initialize();

            this.files = new ObservableCollection<FileModel>();
            this.BindingContext = this;

            // userLanguage is only set when a language has been saved; without one the page says
            // the audio is not supported.
            Title = userLanguage?.GetDisplayTitle;

            // Loading is hooked to Appearing rather than run here, so the archive is fetched again
            // each time the page is shown, for example after returning from the player page.
            Appearing += AudioPage_AppearingAsync;
        }

        private void LoadUserSettings()
        {
            // The language model is read only when the plain language key holds a non-empty
            // string; otherwise userLanguage stays null.
            if (!string.IsNullOrEmpty(Core.Utils.GetPropData<string>(Core.Constants.PROP_KEY_LANGUAGE)))
            {
                userLanguage = Core.Utils.GetPropData<LanguageModel>(Core.Constants.PROP_KEY_LANGUAGE_MODEL);
            }
        }

        /// <summary>
        /// Returns true only when the language has a non-empty archive link, and switches between
        /// the not-supported label and the audio view to match. With no language saved, the label
        /// shows empty parentheses for the title.
        /// </summary>
        private bool CheckIfSupported()
        {
            if (!string.IsNullOrEmpty(this.userLanguage?.AudioArchiveLink))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.lblNotSupported.IsVisible = false;
                    this.viewAudio.IsVisible = true;
                });

                return true;

            } else {

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.lblNotSupported.Text = $"'Audio' feature is not supported{Environment.NewLine} in the selected language ({this.userLanguage?.Title}).";
                    this.lblNotSupported.IsVisible = true;
                    this.viewAudio.IsVisible = false;
                });

                return false;
            }
        }

        /// <summary>
        /// This is async void because it is an event handler; LoadArchive catches its own
        /// exceptions and shows them in the error label.
        /// </summary>
        private async void AudioPage_AppearingAsync(object sender, EventArgs e)
        {
            await LoadArchive();
        }

        private async Task<bool> LoadArchive()
        {
            try
            {   
                // Check while connecting to the internet 
                if (!Connectivity.NetworkAccess.Equals(NetworkAccess.Internet))
                {
                    // Throwing sends the message through the catch block to ToggleError, and the
                    // finally block still hides the loading indicator.
                    throw new Exception($"{Core.Constants.NO_INTERNET_ICON}Cannot load the songs\nas there is no internet connectivity.");
                }

                //If not supported return
                if (!CheckIfSupported())
                {
                    // An unsupported language is not treated as an error, so this returns true and
                    // the label set by CheckIfSupported carries the message.
                    return true;
                }

                ToggleLoading(true);
                ToggleError(false);

                // A null result from the server is turned into an exception, so the user sees a
                // retry message instead of a crash on AddRange.
                var result = await new ArchiveManager().FetchFilesFromServerAsync(true, userLanguage.AudioArchiveLink)
                    ?? throw new Exception("Failed to load the audio archive.\nPlease try again later.");
                // The folders downloaded for this language follow the server's.
                result.AddRange(DirectoryBrowser.GetDownloadedDirectories(userLanguage.Title));

                // When the combined list is empty, the previously bound collection stays on
                // screen.
                if (result != null && result.Count > 0)
                {
                    // Replacing the collection swaps the list's source; re-setting BindingContext
                    // is what makes the ListView pick up the new instance, since the "files"
                    // property raises no change notification. It is cleared first, as setting the
                    // same object again changes nothing.
                    this.files = new ObservableCollection<FileModel>(result);
                    this.BindingContext = null;
                    this.BindingContext = this;
                }

                return true;
            }
             catch (Exception ex)
            {
                this.ToggleError(true, ex.Message);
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
                this.activityIndicator.IsVisible = isRunning;
                this.activityIndicator.IsRunning = isRunning;
            });
        }

        private void ToggleError(bool show, string message = "")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The icon prefix is written even when hiding, with an empty message; only
                // IsVisible decides whether it is seen.
                this.lblError.Text = Core.Constants.ERROR_ICON + message;
                this.lblError.IsVisible = show;
            });
        }

        async void OnFileSelected(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            FileModel selectedFile = (FileModel)e.Item;
            await Navigation.PushAsync(new AudiosPlayerPage(selectedFile));
        }

        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// Runs for each cell as its binding context changes. Clearing ContextActions first keeps a
        /// reused cell from carrying over the Delete item of a previous downloaded file.
        /// </summary>
        void OnListViewBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (this.BindingContext == null)
                return;

            ViewCell cell = (ViewCell)sender;
            FileModel fileObj = cell.BindingContext as FileModel;

            cell.ContextActions.Clear();

            if (fileObj != null && fileObj.IsOfflineResource)
            {
                // The file travels with the menu item as its CommandParameter, so the click
                // handler knows which entry to delete.
                MenuItem menuDelete = new MenuItem() { Text = "Delete", IsDestructive = true, CommandParameter = fileObj };
                menuDelete.Clicked += DeleteMenu_Clicked;
                cell.ContextActions.Add(menuDelete);
            }
        }

        async void DeleteMenu_Clicked(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            FileModel file = (FileModel)menuItem.CommandParameter;

            if (await this.DisplayAlert("Deletion Warning!", $"Are you sure to permanently delete '{file.Title}' and all its files?", "Yes", "No"))
            {
                // The entry leaves the collection only after its directory was deleted, so the
                // list keeps matching the disk. Because files is observable, removing the item
                // updates the list without rebinding.
                if(await DirectoryBrowser.DeleteDirectory(file.FileName))
                {
                    this.files.Remove(file);

                } else
                {
                    await this.DisplayAlert("Failed to delete!", "Problem occurred in deleting this directory", "OK");
                }    
            }
        }
    }
}

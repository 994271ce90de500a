/*
 * Represents one file or folder entry in a Xamarin.Forms list and tells bound views when its icon
 * or background should be redrawn. Setting IsPlaying or IsSelected raises PropertyChanged for the
 * derived GetIcon or GetSelectedColor property. Their getters then rebuild the value from the
 * current flags and the application resources.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace DrabeTor.Modules
{
    public class FileModel : INotifyPropertyChanged
    {
        private bool _IsPlaying;
        private string _IconImage;
        private bool _IsSelected;

        /// <summary>
        /// New entries start unselected, online and with folder download off.
        /// </summary>
        public FileModel()
        {
            _IsSelected = false;
            IsOfflineResource = false;
            AllowDirDownload = false;
        }

        public string Title { get; set; }
        public string Tagline { get; set; }
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
        public bool AllowDirDownload { get; set; }

        public bool IsOfflineResource { get; set; }

        /// <summary>
        /// Returns null while Title is unset.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }

        public bool IsPlaying
        {
            get { return _IsPlaying; }
            set
            {
                _IsPlaying = value;
                // Only the GetIcon name is raised, so bindings to IsPlaying itself are not
                // refreshed.
                OnPropertyChanged(nameof(GetIcon));
            }
        }

        public string GetIcon
        {
            get
            {
                // The icon is rebuilt on every read, so a change to IsDirectory or
                // IsOfflineResource shows on the next read even though those setters raise
                // nothing.
                SetIcon();
                return _IconImage;
            }
        }

        private void SetIcon()
        {
            // Folder state wins over playing state, so a playing directory still shows a folder
            // icon.
            if (IsDirectory)
                _IconImage = IsOfflineResource ? "listfolderoffline.png" : "listfolder.png";
            else if (IsPlaying)
                _IconImage = "liststop.png";
            else
                _IconImage = "listplay.png";
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                // This literal must match the GetSelectedColor property name, or bound backgrounds
                // will not refresh.
                OnPropertyChanged("GetSelectedColor");
            }
        }

        public Color GetSelectedColor
        {
            get
            {
                // Picks one of four resource keys from the offline and selected flags, so all four
                // must exist in the application resources.
                if (IsOfflineResource)
                {
                    if (!_IsSelected)
                        return (Color)Application.Current.Resources["ListOfflineBackground"];
                    return (Color)Application.Current.Resources["ListOfflineBackgroundSelected"];
                }
                if (!_IsSelected)
                    return (Color)Application.Current.Resources["ListBackground"];
                return (Color)Application.Current.Resources["ListBackgroundSelected"];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is simply skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

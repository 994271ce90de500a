/*
 * Builds the side-bar menu page. The code-behind shows the app name, makes a private view model
 * its binding context and exposes the XAML menu and language list views as public fields. The view
 * model holds a fixed list of three menu items, a language list fetched through LanguageManager,
 * and two flags that decide which list is visible. ShowMenuList, ShowLanguageList and the language
 * click handler all go through ToggleLanguageSelection. That method also retries the fetch while
 * no language list has loaded, and a successful fetch switches the view back to the main menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DrabeTor.Core;
using DrabeTor.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrabeTor.UI.Menu
{
    //
    //  MENU PAGE MASTER USED TO RENDER THE SIDE BAR MENU
    //
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPageMaster : ContentPage
    {
        public ListView MenuListView;
        public ListView LangListView;

        MenuPageMasterViewModel model = null;

        public MenuPageMaster()
        {
            // InitializeComponent must run first, because the named XAML elements such as
            // lblAppName and MenuItemsListView are only assigned by it.
            InitializeComponent();
            lblAppName.Text = Constants.APP_NAME;
            
            model = new MenuPageMasterViewModel();
            BindingContext = model;
            MenuListView = MenuItemsListView;
            LangListView = LanguageListView;
        }

        /// <summary>
        /// Passes 0, which matches neither forced case, so both flags are flipped. From the start
        /// state a click shows the language list, and a second click brings the menu back.
        /// </summary>
        void OnLanguageClicked(object sender, EventArgs args)
        {
            model.ToggleLanguageSelection(0);
        }

        public void ShowLanguageList()
        {
            model.ToggleLanguageSelection(2);
        }
        public void ShowMenuList()
        {
            model.ToggleLanguageSelection(1);
        }
        /// <summary>
        /// Returns the first entry, the Home item with Id 0, or null if MenuItems were empty.
        /// </summary>
        public MenuPageMenuItem GetHomePage()
        {
            return model.MenuItems.FirstOrDefault();
        }


        private class MenuPageMasterViewModel : INotifyPropertyChanged
        {
            public ObservableCollection<MenuPageMenuItem> MenuItems { get; set; }
            public ObservableCollection<LanguageModel> LanguageItems { get; set; }
            /// <summary>
            /// These auto-properties raise no change event themselves, so every change is announced
            /// by an explicit OnPropertyChanged call that passes the property name.
            /// </summary>
            public Boolean showLanguageMenu { get; set; }
            public Boolean showMainMenu { get; set; }

            public LanguageModel selectedLang { get; set; }
            public String errorMessage { get; set; }

            /// <summary>
            /// Stays false until a fetch returns a non-null list. While it is false, each
            /// ToggleLanguageSelection call starts another fetch.
            /// </summary>
            bool langLoaded = false;

            public MenuPageMasterViewModel()
            {
                MenuItems = new ObservableCollection<MenuPageMenuItem>(new[]
                {
                    new MenuPageMenuItem { Id = 0, Title = "Home", Icon = "", TargetType = typeof(MainPage)  },
                    new MenuPageMenuItem { Id = 4, Title = "Feedback", Icon = "", TargetType = typeof(FeedbackPage) },
                    new MenuPageMenuItem { Id = 5, Title = "About Us", Icon = "", TargetType = typeof(AboutPage) },
                });
                LoadLanguages();

                showLanguageMenu = false;
                showMainMenu = true;
            }

            //
            // Force Param : 1 to show main menu , 2 to show language list
            //
            public void ToggleLanguageSelection(int forceMenu)
            {

                if (forceMenu == 1)
                {
                    showLanguageMenu = false;
                    showMainMenu = true;
                }
                else if (forceMenu == 2)
                {
                    showLanguageMenu = true;
                    showMainMenu = false;
                }
                else
                {
                    // The flags start opposite (main true, language false), and every branch keeps
                    // them opposite, so flipping both swaps which list is visible.
                    showLanguageMenu = !showLanguageMenu;
                    showMainMenu = !showMainMenu;
                }

                // The fetch runs asynchronously, so the two flag changes below are raised before
                // it finishes.
                if (!langLoaded)
                {
                    LoadLanguages();
                }

                OnPropertyChanged("showLanguageMenu");
                OnPropertyChanged("showMainMenu");
            }

            //********************************************************
            // Observable Implement
            //********************************************************

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Being async void, callers cannot await it, and its results reach the view only
            /// through the change events raised at its end.
            /// </summary>
            private async void LoadLanguages()
            {
                errorMessage = "";
                LanguageManager lm = new LanguageManager();
                List<LanguageModel> langList = await lm.FetchLanguagesFromServerAsync();

                // The collection is replaced rather than cleared, so the view only sees it after
                // the LanguageItems change is raised below. It is replaced once the fetch is back,
                // so a second fetch started meanwhile does not add its items to the same list.
                LanguageItems = new ObservableCollection<LanguageModel>();

                if (langList != null)
                {
                    String savedLanguage = Utils.GetPropData<String>(Constants.PROP_KEY_LANGUAGE);

                    // With no saved title, the default title is used and stored, so later loads
                    // find it.
                    if (String.IsNullOrEmpty(savedLanguage))
                    {
                        savedLanguage = Constants.DEFAULT_LANG_TITLE;
                        Utils.SetPropData(Constants.PROP_KEY_LANGUAGE, savedLanguage, true);
                    }

                    foreach (LanguageModel l in langList)
                    {
                        LanguageItems.Add(l);
                        // If several entries share the saved title, the last one wins. If none
                        // matches, selectedLang keeps its earlier value (null at first) and no
                        // model is stored.
                        if (l.Title == savedLanguage)
                        {
                            selectedLang = l;
                            Utils.SetPropData(Constants.PROP_KEY_LANGUAGE_MODEL, l, true);
                        }
                    }

                    langLoaded = true;
                    OnPropertyChanged("selectedLang");
                    OnPropertyChanged("LanguageItems");
                    // Forces the main menu after a successful load, even if the language list was
                    // showing.
                    ToggleLanguageSelection(1);
                }
                else
                {
                    langLoaded = false;
                    errorMessage = "Failed to fetch languages. Please ensure your have internet connection.";
                }

                // Raised on both paths. On success it carries the empty string set at the start,
                // which clears an earlier failure message.
                OnPropertyChanged("errorMessage");
            }
        }
    }
}

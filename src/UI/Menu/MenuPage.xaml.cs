/*
 * Hosts a side menu and a detail area, opening the chosen menu entry as a new page in a fresh
 * navigation stack. The side panel also holds a language list; picking a language stores it in app
 * properties and returns to the home entry. Whenever the panel closes it is reset to the menu
 * list. Back presses are consumed on screens other than the main page, and from the root of such a
 * screen the app returns home.
 */
using System;
using DrabeTor.Core;
using DrabeTor.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrabeTor.UI.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : MasterDetailPage
    {
        public MenuPage()
        {
            InitializeComponent();
            MasterPage.MenuListView.ItemSelected += MenuListView_ItemSelected;
            MasterPage.LangListView.ItemSelected += LangListView_ItemSelected;
            IsPresentedChanged += MenuPage_IsPresentedChanged;
        }

        private void MenuPage_IsPresentedChanged(object sender, EventArgs e)
        {
            if (!IsPresented)
            {
                // Without this, a panel closed while the language list was showing would reopen on
                // that list.
                MasterPage.ShowMenuList();
            }
        }

        public void ShowMenuToChooseLanguage()
        {
            IsPresented = true;
            MasterPage.ShowLanguageList();
        }

        private void MenuListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MenuPageMenuItem item = (e.SelectedItem as MenuPageMenuItem);
            if (item == null)
            {
                return;
            }
            SwitchScreen(item);
            // Cleared so that the same entry can be chosen again after back has gone home.
            MasterPage.MenuListView.SelectedItem = null;
        }

        private void LangListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is LanguageModel item))
            {
                return;
            }
            Utils.SetPropData(Constants.PROP_KEY_LANGUAGE, item.Title, false);
            Utils.SetPropData(Constants.PROP_KEY_LANGUAGE_MODEL, item, true);
            MasterPage.ShowMenuList();
            SwitchScreen(MasterPage.GetHomePage());
        }

        void SwitchScreen(MenuPageMenuItem item)
        {
            if (item == null)
            {
                return;
            }
            // TargetType must be a Page with a parameterless constructor, or this throws; each
            // switch builds a new page, so earlier screen state is not kept.
            var page = (Page)Activator.CreateInstance(item.TargetType);
            page.Title = item.Title;

            // Replacing Detail drops the whole previous navigation stack.
            Detail = new NavigationPage(page);
            IsPresented = false;
        }

        protected override bool OnBackButtonPressed()
        {
            var detail = (NavigationPage)Detail;
            if (detail.CurrentPage.GetType() != typeof(MainPage))
            {
                // Current page is the stack's root, so there is nothing to go back to within it;
                // going home keeps back from leaving the app.
                if (detail.RootPage.GetType() == detail.CurrentPage.GetType())
                {
                    base.OnBackButtonPressed();
                    SwitchScreen(MasterPage.GetHomePage());
                    return true;
                }

                base.OnBackButtonPressed();
                return true;
            }
            base.OnBackButtonPressed();
            // Returning false on the main page lets the platform handle back itself.
            return false;
        }
    }
}

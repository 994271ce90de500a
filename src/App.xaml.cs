using DrabeTor.Core;
using DrabeTor.UI;
using DrabeTor.UI.Menu;
using Xamarin.Forms;

namespace DrabeTor
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // A first start signs up; LoginPage then pushes the menu and removes itself.
            if (Utils.CheckIfRegisteredAlready())
            {
                MainPage = new MenuPage();
            }
            else
            {
                MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}

/*
 * Loads the settings page's XAML layout, then binds it to a new SettingsViewModel.
 */
using Dallefen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Dallefen.Views
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            // Each page instance creates its own view model object.
            BindingContext = new SettingsViewModel();
        }
    }
}

/*
 * Xamarin.Forms page that loads its XAML layout and binds a new ProfileViewModel.
 */
using Dallefen.ViewModels;
using Xamarin.Forms;

namespace Dallefen.Views
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
            // Each page instance creates its own view model.
            BindingContext = new ProfileViewModel();
        }
    }
}

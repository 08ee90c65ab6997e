/*
 * Loads the page's XAML layout, then binds it to a new LoginViewModel.
 */
using Dallefen.ViewModels;

using Xamarin.Forms;

namespace Dallefen.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
        }
    }
}

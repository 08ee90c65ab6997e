/*
 * Shows the help screen: loads its XAML layout, then binds a fresh HelpViewModel.
 */
using Dallefen.ViewModels;
using Xamarin.Forms;
namespace Dallefen.Views
{
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
            BindingContext = new HelpViewModel();
        }
    }
}

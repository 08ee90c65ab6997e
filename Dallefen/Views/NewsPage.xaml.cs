/*
 * Builds the news page's XAML layout and binds it to a new NewsViewModel.
 */
using Dallefen.ViewModels;
using Xamarin.Forms;

namespace Dallefen.Views
{
    public partial class NewsPage : ContentPage
    {
        public NewsPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model.
            BindingContext = new NewsViewModel();
        }
    }
}

/*
 * Builds a Xamarin.Forms page from its compiled XAML and binds it to a new FeedViewModel.
 */
using Dallefen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dallefen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedPage : ContentPage
    {
        public FeedPage()
        {
            InitializeComponent();

            // Each page instance gets its own view model.
            this.BindingContext = new FeedViewModel();
        }
    }
}

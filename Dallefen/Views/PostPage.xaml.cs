using Dallefen.ViewModels;
using Xamarin.Forms;

namespace Dallefen.Views
{
    public partial class PostPage : ContentPage
    {
        public PostPage()
        {
            InitializeComponent();
            // Made when the tab is first opened, so PostViewModel finds App.ListCategory loaded.
            BindingContext = new PostViewModel();
        }
    }
}

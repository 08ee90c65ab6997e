using Dallefen.ViewModels;
using Xamarin.Forms;

namespace Dallefen.Views
{
    public partial class PhotoPage : ContentPage
    {
        public PhotoPage()
        {
            InitializeComponent();
            // The route's query fills PhotoViewModel's properties through its QueryProperty attributes.
            BindingContext = new PhotoViewModel();
        }
    }
}

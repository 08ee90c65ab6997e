/*
 * Loads the page's XAML layout, then binds each new page to its own information view model.
 */
using Xamarin.Forms;

namespace Dallefen.Views
{
    public partial class InformationPage : ContentPage
    {
        public InformationPage()
        {
			InitializeComponent();

			BindingContext = new ViewModels.InformationViewModel();
		}
    }
}

/*
 * Code-behind for a compiled XAML page that builds its layout and binds it to its own new
 * ContestViewModel.
 */
using Dallefen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Dallefen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContestPage : ContentPage
	{
		public ContestPage()
		{
			InitializeComponent();
			// Each page instance creates a separate view model, so page instances share no binding
			// state.
			BindingContext = new ContestViewModel();
        }
	}
}

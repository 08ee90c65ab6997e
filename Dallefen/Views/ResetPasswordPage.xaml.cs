/*
 * Loads the page's compiled XAML layout, then binds it to a new reset-password view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dallefen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResetPasswordPage : ContentPage
	{
        public ResetPasswordPage()
        {
            InitializeComponent();

            // Each page instance creates its own view model, so no state is shared between pages.
            BindingContext = new ViewModels.ResetPasswordViewModel();
        }

    }
}

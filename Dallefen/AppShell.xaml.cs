using Dallefen.Views;
using Xamarin.Forms;

namespace Dallefen
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Pages pushed on top of the current tab with a relative route.
            Routing.RegisterRoute(nameof(HelpPage), typeof(HelpPage));
            Routing.RegisterRoute(nameof(ResetPasswordPage), typeof(ResetPasswordPage));
            Routing.RegisterRoute(nameof(NewsPage), typeof(NewsPage));
            Routing.RegisterRoute(nameof(ContestPage), typeof(ContestPage));
            Routing.RegisterRoute(nameof(PhotoPage), typeof(PhotoPage));
        }
    }
}

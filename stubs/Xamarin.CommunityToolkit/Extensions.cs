// Stands in for Xamarin.CommunityToolkit (not served here): a toast from any element, shown as an Android toast.
using System.Threading.Tasks;
using Android.Widget;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        /// <summary>Shows the message as a toast; like an Android toast, it does not wait for the toast to go.</summary>
        public static Task DisplayToastAsync(this VisualElement element, string message, int durationMilliseconds = 3000)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
            return Task.CompletedTask;
        }
    }
}

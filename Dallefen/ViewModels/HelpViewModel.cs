/*
 * Gives the help page its contact actions: back navigation, a phone call, an SMS, a WhatsApp link
 * opened in a browser, and an email. Each command awaits one of the public methods. Those methods
 * hold IsBusy while they run, so a tap made while another action is running is ignored. Each
 * method turns a failure into an alert on the main page. Creating the view model logs an App
 * Center "Opened Page" event tagged HelpPage.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Email = Xamarin.Essentials.Email;
using PhoneCall = Xamarin.Essentials.PhoneDialer;
using Sms = Xamarin.Essentials.Sms;

namespace Dallefen.ViewModels
{
    /// <summary>
    /// Class that provide functionalities for help page
    /// </summary>
    public class HelpViewModel : BaseViewModel
    {
        #region Public Properties

        public string AppVersion { get; }
        public string SelectedlanguageFull { get; }

        public Command BackCommand { get; }
        public Command PhoneCommand { get; }
        public Command SmsCommand { get; }
        public Command WhatsappCommand { get; }
        public Command EmailCommand { get; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Construct for HelpViewModel class
        /// </summary>
        public HelpViewModel()
        {
            Title = "Helpdesk";


            BackCommand = new Command(async () =>
            {
                await Shell.Current.GoToAsync("..");

            });

            // Each contact command uses a fixed destination and leaves all checks and error
            // handling to the method it awaits.
            PhoneCommand = new Command(async () =>
            {
                await PlacePhoneCall("+351900000000");

            });

            SmsCommand = new Command(async () =>
            {
                // Passes an empty message text, so the compose screen opens with only the
                // recipient filled in.
                await SendSms("", "+351900000000");
            });

            WhatsappCommand = new Command(async () =>
            {
                // The WhatsApp contact is reached through a web link in OpenBrowser, so it shares
                // that method's busy guard and browser error message.
                await OpenBrowser(new Uri("https://wa.me/+351900000000"));
            });

            EmailCommand = new Command(async () =>
            {
                await SendEmail("Ajuda", "", new List<string> { "geral@support.example" });
            });

            Analytics.TrackEvent("Opened Page", new Dictionary<string, string>
            {
                { "Page", "HelpPage" }
            });
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Opens the Browser.
        /// </summary>
        /// <returns>The browser with Uri Task.</returns>
        /// <param name="uri">URI.</param>
        public async Task OpenBrowser(Uri uri)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // iOS opens the link in the external browser. Other platforms use the
                // system-preferred in-app browser with a hidden title, white controls and a
                // toolbar coloured from the app's "Primary" resource.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    await Browser.OpenAsync(uri, BrowserLaunchMode.External);
                }
                else
                {
                    await Browser.OpenAsync(uri, new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Hide,
                        PreferredToolbarColor = (Color)Application.Current.Resources["Primary"],
                        PreferredControlColor = Color.White
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including a lookup failure for the "Primary" resource, shows
                // the same no-browser alert.
                await Application.Current.MainPage.DisplayAlert("Erro", "Não tem um navegador instalado no dispositivo", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Places the phone call Task.
        /// </summary>
        /// <returns>The phone call.</returns>
        /// <param name="number">Number.</param>
        public async Task PlacePhoneCall(string number)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // PhoneDialer.Open is synchronous, so this method awaits only its alerts.
                PhoneCall.Open(number);
            }
            catch (FeatureNotSupportedException ex)
            {
                // FeatureNotSupportedException is caught before the general Exception, so a device
                // without a dialer gets the specific message rather than the generic one.
                await Application.Current.MainPage.DisplayAlert("Erro", "Telefone não está disponivel neste dispositivo", "OK");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Erro", "Por favor tente mais tarde", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends the sms.
        /// </summary>
        /// <returns>The sms Task.</returns>
        /// <param name="messageText">Message text.</param>
        /// <param name="recipient">Recipient.</param>
        public async Task SendSms(string messageText, string recipient)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The single recipient is wrapped in a one-element array, as SmsMessage takes a
                // list of recipients.
                await Sms.ComposeAsync(new SmsMessage(messageText, new[] { recipient }));
            }
            catch (FeatureNotSupportedException ex)
            {
                await Application.Current.MainPage.DisplayAlert("Erro", "SMS não está disponivel neste dispositivo", "OK");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Erro", "Por favor tente mais tarde", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends the email.
        /// </summary>
        /// <returns>The email Task.</returns>
        /// <param name="subject">Subject.</param>
        /// <param name="body">Body.</param>
        /// <param name="recipients">Recipients.</param>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // recipients becomes the To list as given, so EmailCommand's one-address list is
                // the whole set of recipients.
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException ex)
            {
                await Application.Current.MainPage.DisplayAlert("Erro", "Email não está disponivel neste dispositivo", "OK");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Erro", "Por favor tente mais tarde", "OK");
            }
            finally
            {
                // Released in finally, so a failed compose doesn't leave later contact actions
                // blocked by IsBusy.
                IsBusy = false;
            }
        }
        #endregion Public Methods
    }
}

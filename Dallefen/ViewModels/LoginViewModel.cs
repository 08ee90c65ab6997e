/*
 * Signs a user in by fiscal number and password. At construction it tries a silent login with the
 * stored credentials, and the login command sends the typed ones. On a "success" status, both
 * paths save the user's profile fields to Preferences and go to the feed. On a "resetpassword"
 * status, they go to the reset-password page. Only the manual path also saves the fiscal number
 * and password for the next silent login. GetStoredPasswordAsync moves a password found in
 * Preferences into SecureStorage before returning it. IsBusy keeps repeated taps from starting
 * overlapping manual logins.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Dallefen.Helpers;
using Dallefen.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dallefen.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        public LoginViewModel()
        {
            Title = "Login";

            LoginCommand = new Command(OnLoginClicked);
            // Pushes the help route onto the navigation stack rather than replacing the root.
            ForgotCommand = new Command(async () => await Shell.Current.GoToAsync($"HelpPage"));

            OnLoad();
            Analytics.TrackEvent("Opened Page", new Dictionary<string, string> {
                    { "Page", "LoginPage" }
                });
        }

        private async void OnLoad()
        {
            // Every failure in the silent login is swallowed, so the user simply stays on the
            // login form.
            try
            {
                // The password is read first, so a password still held in Preferences is migrated
                // even when the other checks fail and no login is attempted.
                var storedPassword = await GetStoredPasswordAsync();
                // A silent login needs all three values: a non-zero UserId (0 is the default when
                // none is stored), a non-blank fiscal number and a non-blank password.
                if (Preferences.Get("UserId", 0) != 0 && !string.IsNullOrWhiteSpace(Preferences.Get("FiscalNumber", "")) && !string.IsNullOrWhiteSpace(storedPassword))
                {
                    FiscalNumber = Preferences.Get("FiscalNumber", "");
                    var data = await ApiServices.LoginAsync(FiscalNumber, storedPassword);
                    if (data.Status == "success")
                    {
                        // Navigation is awaited before the profile fields are refreshed, so the
                        // new values are written only after the route change.
                        await Shell.Current.GoToAsync($"//FeedPage");

                        Preferences.Set("UserId", data.User.UserId);
                        Preferences.Set("UserNome", data.User.UserNome);
                        Preferences.Set("Embarcacao", data.User.Embarcacao);
                        Preferences.Set("AvatarEmbarcacao", data.User.AvatarEmbarcacao);
                    }
                    else if (data.Status == "resetpassword")
                    {
                        Preferences.Set("UserId", data.User.UserId);
                        Preferences.Set("UserNome", data.User.UserNome);
                        Preferences.Set("Embarcacao", data.User.Embarcacao);
                        Preferences.Set("AvatarEmbarcacao", data.User.AvatarEmbarcacao);

                        // The values are inserted without URL encoding. The keys come from nameof
                        // on ResetPasswordViewModel, so renaming those properties changes the
                        // query keys.
                        await Shell.Current.GoToAsync($"ResetPasswordPage?{nameof(ResetPasswordViewModel.FiscalNumber)}={FiscalNumber}&{nameof(ResetPasswordViewModel.UserId)}={data.User.UserId}");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static async Task<string> GetStoredPasswordAsync()
        {
            // A non-blank Preferences value wins. It is copied into SecureStorage, removed from
            // Preferences and returned. Otherwise the SecureStorage value is returned, which is
            // null when no password is stored.
            var previous = Preferences.Get("Password", "");
            if (!string.IsNullOrWhiteSpace(previous))
            {
                await SecureStorage.SetAsync("Password", previous);
                Preferences.Remove("Password");
                return previous;
            }

            return await SecureStorage.GetAsync("Password");
        }

        private async void OnLoginClicked()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Whitespace-only input counts as empty. This early return skips ClearFields, so
                // the typed values remain, while finally still resets IsBusy.
                if (string.IsNullOrWhiteSpace(FiscalNumber) || string.IsNullOrWhiteSpace(Password))
                {
                    await Shell.Current.DisplayAlert("Erro", "Todos os campos são obrigatórios", "OK");
                    return;
                }

                var dataLogin = await ApiServices.LoginAsync(FiscalNumber, Password);
                if (string.Equals(dataLogin.Status, "success"))
                {
                    await Shell.Current.GoToAsync($"//FeedPage");

                    Preferences.Set("UserId", dataLogin.User.UserId);
                    Preferences.Set("UserNome", dataLogin.User.UserNome);
                    Preferences.Set("Embarcacao", dataLogin.User.Embarcacao);
                    Preferences.Set("AvatarEmbarcacao", dataLogin.User.AvatarEmbarcacao);
                    Preferences.Set("FiscalNumber", FiscalNumber);
                    // The password is written where GetStoredPasswordAsync reads it, and any older
                    // Preferences copy is removed so it cannot take precedence on the next start.
                    await SecureStorage.SetAsync("Password", Password);
                    Preferences.Remove("Password");
                }
                else if (string.Equals(dataLogin.Status, "resetpassword"))
                {
                    // Unlike the silent path, the page change happens before the preferences and
                    // the password are stored.
                    await Shell.Current.GoToAsync($"ResetPasswordPage?{nameof(ResetPasswordViewModel.FiscalNumber)}={FiscalNumber}&{nameof(ResetPasswordViewModel.UserId)}={dataLogin.User.UserId}");

                    Preferences.Set("UserId", dataLogin.User.UserId);
                    Preferences.Set("UserNome", dataLogin.User.UserNome);
                    Preferences.Set("Embarcacao", dataLogin.User.Embarcacao);
                    Preferences.Set("AvatarEmbarcacao", dataLogin.User.AvatarEmbarcacao);
                    Preferences.Set("FiscalNumber", FiscalNumber);
                    await SecureStorage.SetAsync("Password", Password);
                    Preferences.Remove("Password");
                }
                else
                {
                    await Shell.Current.DisplayAlert("Erro", dataLogin.Message, "OK");
                }

                // The fields are cleared after success, reset and error statuses alike, but not
                // when an exception is thrown.
                ClearFields();
            }
            catch (Exception e)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                Crashes.TrackError(e, new Dictionary<string, string> { { "LoginPageModel>OnLoginClicked", e.StackTrace } });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ClearFields()
        {
            FiscalNumber = string.Empty;
            Password = string.Empty;
        }

        #region Properties

        string fiscalNumber;
        public string FiscalNumber
        {
            get => fiscalNumber;
            set => SetProperty(ref fiscalNumber, value);
        }

        string password;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        #endregion Properties

        #region Commands

        public Command LoginCommand { get; }

        public Command ForgotCommand { get; }

        #endregion Commands
    }
}

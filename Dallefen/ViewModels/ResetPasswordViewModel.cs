/*
 * Backs a password-reset page. Shell navigation supplies UserId and FiscalNumber as query
 * parameters, and the change command reads Password and the two validity flags, which this class
 * never computes. If both flags pass, it sends UserId and Password to the reset API. On a
 * "success" status it opens the feed and saves the password in secure storage; otherwise it shows
 * the server message or a generic error. IsBusy stops overlapping submissions.
 */
using Microsoft.AppCenter.Analytics;
using Dallefen.Services;
using Dallefen.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using Dallefen.Models;
using Microsoft.AppCenter.Crashes;

namespace Dallefen.ViewModels
{
    /// <summary>
    /// Each attribute maps the query parameter of the same name onto its property; FiscalNumber is
    /// not read anywhere else in this class.
    /// </summary>
    [QueryProperty(nameof(FiscalNumber), nameof(FiscalNumber))]
    [QueryProperty(nameof(UserId), nameof(UserId))]
    public class ResetPasswordViewModel : BaseViewModel
    {
        private string fiscalNumber;
        public string FiscalNumber
        {
            get => fiscalNumber;
            set => SetProperty(ref fiscalNumber, value);
        }

        private string password;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        private string userId;
        public string UserId
        {
            get => userId;
            set => SetProperty(ref userId, value);
        }

        /// <summary>
        /// Taken as-is by OnChangeClicked, so whatever sets it decides which passwords are
        /// accepted.
        /// </summary>
        private bool isValidPassword;
        public bool IsValidPassword
        {
            get => isValidPassword;
            set => SetProperty(ref isValidPassword, value);
        }

        private bool isSamePassword;
        public bool IsSamePassword
        {
            get => isSamePassword;
            set => SetProperty(ref isSamePassword, value);
        }

        public Command ChangeCommand { get; }
        public Command BackCommand { get; }

        public ResetPasswordViewModel()
        {
            Title = "Reset Password";

            ChangeCommand = new Command(OnChangeClicked);
            BackCommand = new Command(async () => await Shell.Current.GoToAsync(".."));

            Analytics.TrackEvent("Opened Page", new Dictionary<string, string>
            {
                {"Page", "ResetPasswordPage"}
            });
        }

        private async void OnChangeClicked()
        {
            // Ignores taps while a reset runs; the finally block clears IsBusy after early returns
            // and exceptions too.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                if (!IsValidPassword)
                {
                    await Shell.Current.DisplayAlert("Erro", "Senha inválida. Tem de ter pelo menos 8 caracteres, 1 letra e 1 número.", "OK");
                    return;
                }

                if (!IsSamePassword)
                {
                    await Shell.Current.DisplayAlert("Erro", "As senhas não são idênticas.", "OK");
                    return;
                }

                var result = await ApiServices.PasswordResetAsync(UserId, Password);
                // The match is exact and case-sensitive, so any other status text shows the server
                // message.
                if (string.Equals(result.Status, "success"))
                {
                    await Shell.Current.GoToAsync("//FeedPage");
                    // Overwrites any value kept under the "Password" key, only after navigation
                    // finishes.
                    await SecureStorage.SetAsync("Password", Password);
                }
                else
                {
                    await Shell.Current.DisplayAlert("Erro", result.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                // Sends the stack trace under a key naming this method.
                Crashes.TrackError(ex, properties: new Dictionary<string, string> { { "ResetPasswordViewModel>OnChangeClicked", ex.StackTrace } });
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

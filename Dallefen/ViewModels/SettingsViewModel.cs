/*
 * The constructor fills the version text from AppInfo, builds three commands that open a page in
 * the system browser or push the help page, and sends one App Center event each time a
 * SettingsViewModel is made; the commands only read fixed values, so they need no state.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dallefen.ViewModels
{
    /// <summary>
    /// Settings: the app's version, the terms and conditions and the developer's site in the
    /// browser, and the help page.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        public string AppVersion { get; }

        public Command TermsConditionsCommand { get; }
        public Command HelpCommand { get; }
        public Command BrariZaCommand { get; }

        public SettingsViewModel()
        {
            Title = "Settings";
            // On Android VersionString is the package's version name, so "1.2" is shown as "Versão
            // 1.2".
            AppVersion = $"Versão {AppInfo.VersionString}";

            TermsConditionsCommand = new Command(async () => await Browser.OpenAsync(new Uri("https://dallefen.example/termos-e-condicoes"), BrowserLaunchMode.SystemPreferred));
            // This relative route resolves only because AppShell registers HelpPage with Routing.
            HelpCommand = new Command(async () => await Shell.Current.GoToAsync("HelpPage"));
            BrariZaCommand = new Command(async () => await Browser.OpenAsync(new Uri("https://brariza.example"), BrowserLaunchMode.SystemPreferred));

            Analytics.TrackEvent("Opened Page", new Dictionary<string, string> { { "Page", "SettingsPage" } });
        }
    }
}

/*
 * Configures the Xamarin.Forms app: names the MonkeyCache store, shows the shell, and on start
 * turns on App Center analytics and crash reporting for physical devices, then loads categories
 * from the API into ListCategory. A non-success status shows the server's message, while an
 * exception shows a generic alert and is sent to App Center with its stack trace.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MonkeyCache.FileStore;
using Dallefen.Models;
using Dallefen.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace Dallefen
{
    public partial class App : Application
    {
        private ObservableCollection<Category> listCategory;

        public App()
        {
            InitializeComponent();

            // MonkeyCache needs ApplicationId set before Barrel is used, so it is set here in the
            // constructor.
            Barrel.ApplicationId = "dallefen";

            MainPage = new AppShell();
        }

        protected override async void OnStart()
        {
            // Emulators and simulators skip App Center, so they send no analytics or crash
            // reports.
            if(DeviceInfo.DeviceType == DeviceType.Physical)
            {
                AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" +
                  "android=YOUR_ANDROID_APP_SECRET;",
                  typeof(Analytics), typeof(Crashes));
            }

            try
            {
                    var response = await ApiServices.GetCategoriesAsync();

                    // Only the exact, case-sensitive "success" fills ListCategory; otherwise it
                    // stays null at first launch.
                    if (string.Equals(response.Status, "success"))
                    {
                        ListCategory = new ObservableCollection<Category>(response.ListCategory);
                    }
                    else
                    {
                        await Shell.Current.DisplayAlert("Erro", response.Message, "OK");
                    }
            }
            catch (Exception ex)
            {

                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");

                var properties = new Dictionary<string, string>
                {
                    { "App>OnStart", ex.StackTrace }
                };
                Crashes.TrackError(ex, properties);
            }                        
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public ObservableCollection<Category> ListCategory { get => listCategory; set => listCategory = value; }
    }
}

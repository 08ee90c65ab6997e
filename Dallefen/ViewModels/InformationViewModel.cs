/*
 * Loads news and contests from ApiServices into two observable lists, lets the view switch between
 * them, opens detail pages when an item is selected and opens a weather page in a browser. The
 * constructor starts OnLoad without awaiting it. The lists therefore fill in later, and the bound
 * UI follows them through collection change events. OnLoad and OpenBrowser share the IsBusy flag.
 * While one of them runs, the other returns at once. For example, tapping the weather button
 * during the initial load does nothing.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Dallefen.Helpers;
using Dallefen.Models;
using Dallefen.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dallefen.ViewModels
{
    public class InformationViewModel : BaseViewModel
    {
        /// <summary>
        /// Items are only appended, never cleared, so each successful OnLoad call adds the full
        /// server list again.
        /// </summary>
        public ObservableCollection<News> ListNews { get; }
        public ObservableCollection<Contest> ListContest { get; }

        public Command ChangeCategoriesCommand { get; }
        public Command WeatherCommand { get; }
        public Command<News> SelectedNewsCommand { get; }
        public Command<Contest> SelectedContestCommand { get; }

        public InformationViewModel()
        {
            Title = "Information";
            ListNews = new ObservableCollection<News>();
            ListContest = new ObservableCollection<Contest>();

            ChangeCategoriesCommand = new Command(() =>
            {
                // The backing field starts false, so the first tap sets IsNewsActive to true and
                // each later tap flips it.
                IsNewsActive = !IsNewsActive;
            });

            WeatherCommand = new Command(async () =>
            {
                await OpenBrowser(new Uri("https://www.ipma.pt/pt/maritima/boletins/fq.jsp?var=az65"));
            });

            // Both commands name OnItemSelected, and the Command's type argument picks the News or
            // the Contest overload.
            SelectedNewsCommand = new Command<News>(OnItemSelected);
            SelectedContestCommand = new Command<Contest>(OnItemSelected);

            // OnLoad is async void, so construction finishes before any data arrives, and
            // exceptions are handled inside OnLoad itself.
            OnLoad();
            Analytics.TrackEvent("Opened Page", new Dictionary<string, string> {
                { "Page", "InformationPage" }
            });
        }

        public async void OnLoad()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The two requests run one after the other. A non-success news status still lets
                // contests load, but an exception from the news request skips the contest request
                // entirely.
                var dataNews = await ApiServices.GetNewsAsync();
                // string.Equals here is ordinal and case-sensitive, so a status of "Success" is
                // treated as a failure and the server's Message is shown.
                if (string.Equals(dataNews.Status, "success"))
                {
                    foreach (var r in dataNews.ListNews)
                    {
                        ListNews.Add(r);
                    }
                }
                else
                {
                    await Shell.Current.DisplayAlert("Erro", dataNews.Message, "OK");
                }

                var dataContest = await ApiServices.GetContestsAsync();
                if (string.Equals(dataContest.Status, "success"))
                {
                    foreach (var r in dataContest.ListContest)
                    {
                        ListContest.Add(r);
                    }
                }
                else
                {
                    await Shell.Current.DisplayAlert("Erro", dataContest.Message, "OK");
                }
            }
            catch (Exception e)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                Crashes.TrackError(e, new Dictionary<string, string> { { "FeedViewModel>OnLoad", e.StackTrace } });
            }
            finally
            {
                // The flag is reset on every path, including after an error alert, so later loads
                // and browser opens are not blocked.
                IsBusy = false;
            }
        }

        #region Properties

        bool isNewsActive;
        public bool IsNewsActive
        {
            get => isNewsActive;
            set => SetProperty(ref isNewsActive, value);
        }

        News _selectedNews;
        public News SelectedNews
        {
            get => _selectedNews;
            set => SetProperty(ref _selectedNews, value);
        }

        async void OnItemSelected(News item)
        {
            if (item == null)
                return;

            // Each value is URL-encoded so that characters such as & or = in a description cannot
            // split the query. For example, "a&b" is sent as "a%26b". The keys match the
            // QueryProperty names on NewsViewModel.
            await Shell.Current.GoToAsync($"NewsPage?Imagem={WebUtility.UrlEncode(item.Imagem)}&DataCriacao={WebUtility.UrlEncode(item.DataCriacao)}&Descricao={WebUtility.UrlEncode(item.Descricao)}");
            // The selection is cleared only after navigation completes, so the same item produces
            // a fresh change when it is tapped again.
            SelectedNews = null;
        }

        Contest _selectedContest;
        public Contest SelectedContest
        {
            get => _selectedContest;
            set => SetProperty(ref _selectedContest, value);
        }

        async void OnItemSelected(Contest item)
        {
            if (item == null)
                return;

            // Same pattern as the news overload, with Regulamento taking the place of DataCriacao
            // in the query.
            await Shell.Current.GoToAsync($"ContestPage?Imagem={WebUtility.UrlEncode(item.Imagem)}&Descricao={WebUtility.UrlEncode(item.Descricao)}&Regulamento={WebUtility.UrlEncode(item.Regulamento)}");
            SelectedContest = null;
        }

        public async Task OpenBrowser(Uri uri)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // iOS uses the system-preferred browser. Other platforms launch an external
                // browser with the toolbar coloured from the app's "Primary" resource.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    await Browser.OpenAsync(uri, new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred
                    });
                }
                else
                {
                    await Browser.OpenAsync(uri, new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.External,
                        TitleMode = BrowserTitleMode.Hide,
                        PreferredToolbarColor = (Color?)Application.Current.Resources["Primary"],
                        PreferredControlColor = Color.White
                    });
                }
            }
            catch (Exception)
            {
                // Any exception from the launch, not only a missing browser, produces this
                // message.
                await Application.Current.MainPage.DisplayAlert("Erro", "Não tem um navegador instalado no dispositivo", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion Properties
    }
}

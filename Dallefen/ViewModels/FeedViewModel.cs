/*
 * Loads feed posts from ApiServices into two lists: OriginalListPosts, the unfiltered result of
 * the last successful load, and ListPosts, the observable list that is filtered and shown. OnLoad
 * also builds ArrayCategories, the choices of the action sheet that OnFilter uses to rebuild
 * ListPosts from OriginalListPosts. OnLike sends a like to the server and toggles the user's id in
 * a post's Likes. OnLoad runs from the constructor, from RefreshCommand and whenever ForceRefresh
 * is set true. All three operations share IsBusy, so a call that arrives while another is running
 * returns without acting. Failures become alerts plus App Center crash reports.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Dallefen.Models;
using Dallefen.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dallefen.ViewModels
{
    /// <summary>
    /// Shell sets ForceRefresh from the query parameter of the same name, and the property's setter
    /// turns that into a reload.
    /// </summary>
    [QueryProperty(nameof(ForceRefresh), nameof(ForceRefresh))]
    public class FeedViewModel : BaseViewModel
    {
        #region Public Properties

        public Command<Post> LikeCommand { get; }
        public Command FilterCommand { get; }
        public Command RefreshCommand { get; }

        #endregion Public Properties

        #region Private Variables

        private bool forceRefresh;
        private ObservableCollection<Post> listPosts;
        private List<Post> originalListPosts;
        /// <summary>
        /// Action sheet choices built at the end of OnLoad; null until a load has reached that
        /// step.
        /// </summary>
        private string[] ArrayCategories;

        private bool isRefreshing;

        #endregion Private Variables

        #region Constructors

        public FeedViewModel()
        {
            Title = "Feed";
            ListPosts = new ObservableCollection<Post>();
            OriginalListPosts = new List<Post>();

            LikeCommand = new Command<Post>(OnLike);
            FilterCommand = new Command(OnFilter);
            RefreshCommand = new Command(() => {
                // Passes true so OnLoad clears ListPosts before adding the newly loaded posts.
                OnLoad(true);
            });

            // OnLoad is async void, so the constructor returns before any posts arrive, and
            // OnLoad's own catch handles its errors.
            OnLoad();
            Analytics.TrackEvent("Opened Page", new Dictionary<string, string>
            {
                { "Page", "FeedPage" }
            });
        }

        #endregion Constructors

        #region Public Methods

        public async void OnLoad(bool forceRefresh = false)
        {
            // Besides doing nothing, a call made while another operation holds IsBusy clears
            // IsRefreshing, so a refresh started during a like or filter still ends.
            if (IsBusy)
            {
                IsRefreshing = false;
                return;
            }

            IsBusy = true;

            try
            {
                var resultFeed = await ApiServices.GetPostsAsync("", "", "", "", 5, forceRefresh);

                if (string.Equals(resultFeed.Status, "success"))
                {
                    // Replaced only on success, so a failed response leaves the source list that
                    // the filter works from.
                    OriginalListPosts = resultFeed.ListPosts;

                    // Without forceRefresh the posts are appended to whatever ListPosts already
                    // holds; only a forced load clears the list first.
                    if (forceRefresh)
                    {
                        ListPosts.Clear();
                    }

                    foreach (var post in OriginalListPosts)
                    {
                        ListPosts.Add(post);
                    }
                }
                else
                {
                    await Shell.Current.DisplayAlert("Erro", resultFeed.Message, "OK");
                }

                // The categories of App.OnStart may not have arrived yet, or have failed: they are
                // asked for here then.
                if (((App)Application.Current).ListCategory == null)
                {
                    var resultCategories = await ApiServices.GetCategoriesAsync();
                    if (string.Equals(resultCategories.Status, "success"))
                        ((App)Application.Current).ListCategory = new ObservableCollection<Category>(resultCategories.ListCategory);
                }

                var categories = (((App)Application.Current).ListCategory ?? new ObservableCollection<Category>()).Select(s => s.NomeCat).ToList();

                categories.Insert(0, "Todos");
                ArrayCategories = categories.ToArray();
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                // The crash report is keyed by class and method, giving "FeedViewModel>OnLoad",
                // with the stack trace as its value.
                Crashes.TrackError(ex, new Dictionary<string, string> { { nameof(FeedViewModel) + ">OnLoad", ex.StackTrace } });
            }
            finally
            {
                // Runs on success, failure and exception alike, so both the busy flag and the
                // refresh flag are released.
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        public async void OnLike(Post item)
        {
            if (IsBusy)
            {
                return;
            }

            if (item == null)
                return;

            IsBusy = true;

            try
            {
                // Gives 0 when no UserId has been stored.
                int UserId = Preferences.Get("UserId", default(int));

                var resultLike = await ApiServices.LikeAsync(item.FeedId.ToString(), UserId.ToString());

                if (string.Equals(resultLike.Status, "success"))
                {
                    // Likes changes only after the server reports success, as a toggle: with
                    // UserId 7, Likes [3, 7] becomes [3], and [3] becomes [3, 7].
                    if (item.Likes.Contains(UserId))
                    {
                        item.Likes.Remove(UserId);
                        // Writing the item back at its own index raises a Replace change on the
                        // ObservableCollection, so views bound to the list refresh the post. If
                        // the post is not in ListPosts, IndexOf returns -1, the assignment throws
                        // and the catch shows the generic alert.
                        ListPosts[ListPosts.IndexOf(item)] = item;
                    }
                    else
                    {
                        item.Likes.Add(UserId);
                        ListPosts[ListPosts.IndexOf(item)] = item;
                    }
                }
                else
                {
                    await Shell.Current.DisplayAlert("Erro", resultLike.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                Crashes.TrackError(ex, new Dictionary<string, string> { { nameof(FeedViewModel) + ">OnLike", ex.StackTrace } });
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void OnFilter()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // Tapping the cancel button returns "Cancelar", which the next check handles.
                var choosedCategory = await Shell.Current.DisplayActionSheet("Filtro", "Cancelar", null, ArrayCategories);

                // This return still runs the finally block, so IsBusy is released on cancel too.
                if (string.IsNullOrWhiteSpace(choosedCategory) || string.Equals(choosedCategory, "Cancelar"))
                    return;
                else if (string.Equals(choosedCategory, "Todos"))
                {
                    // Assigns a new collection instead of editing the old one, so views are
                    // notified through the ListPosts property itself.
                    ListPosts = new ObservableCollection<Post>(OriginalListPosts);
                }
                else
                {
                    // Matching ignores case and works by substring: choosing "Art" keeps posts
                    // whose Categoria is "art" and also those whose Categoria is "Artes".
                    choosedCategory = choosedCategory.ToLowerInvariant();

                    var list = OriginalListPosts
                        .Where(value => value.Categoria.ToLowerInvariant().Contains(choosedCategory))
                        .ToList();

                    // Edits ListPosts in place, removing posts that don't match and adding
                    // matching ones that are missing. Re-added posts go to the end, so their order
                    // follows when they came back, not their order in OriginalListPosts.
                    foreach (var post in OriginalListPosts)
                    {
                        if (!list.Contains(post))
                            ListPosts.Remove(post);
                        else
                        {
                            if (!ListPosts.Contains(post))
                                ListPosts.Add(post);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                Crashes.TrackError(ex, new Dictionary<string, string> { { nameof(FeedViewModel) + ">OnFilter", ex.StackTrace } });
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion Public Methods

        #region Public Properties 

        /// <summary>
        /// listPosts
        /// </summary>
        public ObservableCollection<Post> ListPosts
        {
            get => listPosts;
            set => SetProperty(ref listPosts, value);
        }


        /// <summary>
        /// originalListPosts
        /// </summary>
        public List<Post> OriginalListPosts
        {
            get => originalListPosts;
            set => SetProperty(ref originalListPosts, value);
        }




        /// <summary>
        /// forceRefresh
        /// </summary>
        public bool ForceRefresh
        {
            get => forceRefresh;
            set
            {
                // Each true reloads, as the Feed tab's view model lives on between publishes.
                if (forceRefresh != value || value)
                {
                    // Setting false when already false does nothing. Setting true to false stores
                    // the value and notifies without loading. Any true, even true over true,
                    // stores, runs a forced reload and then notifies.
                    forceRefresh = value;
                    if (forceRefresh)
                    {
                        OnLoad(true);
                    }
                    OnPropertyChanged();
                }
            }
        }


        public bool IsRefreshing { get => isRefreshing; set => SetProperty(ref isRefreshing, value); }

        #endregion Public Properties
    }
}

/*
 * Shows the signed-in user's profile: the user record read from stored preferences, plus their
 * prizes and posts fetched through ApiServices. The constructor starts OnLoad without awaiting it,
 * so the lists fill in after the page appears. IsEditing, toggled by SaveCommand or the toolbar's
 * edit option, decides what tapping a post does: remove it from the server and the list after
 * confirmation, or open it on PhotoPage. The toolbar also offers logout, which wipes stored
 * preferences and the cache and rebuilds the shell.
 */
using MonkeyCache.FileStore;
using Dallefen.Models;
using Dallefen.Services;
using Dallefen.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Dallefen.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        public ObservableCollection<Prize> ListPrizes { get; }
        public ObservableCollection<Post> ListPosts { get; }
        public Command<Post> SelectedItemCommand { get; }
        public Command ToolbarCommand { get; }
        public Command SaveCommand { get; }

        private Post _selectedItem;
        public ProfileViewModel()
        {
            Title = "Profile";
            ListPrizes = new ObservableCollection<Prize>();
            ListPosts = new ObservableCollection<Post>();

            SaveCommand = new Command(() =>
            {
                // Same toggle as the toolbar's "Editar" option, so either control can enter or
                // leave edit mode.
                IsEditing = !IsEditing;
            });

            SelectedItemCommand = new Command<Post>(OnItemSelected);

            ToolbarCommand = new Command(OnToolbar);

            // OnLoad is async void, so the constructor returns before the requests finish, and
            // OnLoad handles its own exceptions.
            OnLoad();
            Analytics.TrackEvent("Opened Page", new Dictionary<string, string> { { "Page", "ProfilePage" } });
        }

        /// <summary>
        /// Builds User from the preference keys named after its properties, then appends prizes and
        /// posts to the existing lists. Nothing is cleared first, so a repeat call adds the same
        /// items again if the server returns them. A status other than "success" leaves that list
        /// untouched and shows no message.
        /// </summary>
        public async void OnLoad()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                User = new User
                {
                    UserId = Preferences.Get(nameof(User.UserId), 0),
                    UserNome = Preferences.Get(nameof(User.UserNome), ""),
                    Embarcacao = Preferences.Get(nameof(User.Embarcacao), ""),
                    AvatarEmbarcacao = Preferences.Get(nameof(User.AvatarEmbarcacao), ""),
                };

                PrizeRoot result = await ApiServices.GetPrizesAsync("", User.UserId.ToString());

                if (result.Status == "success")
                {
                    foreach (Prize item in result.ListPrize)
                    {
                        ListPrizes.Add(item);
                    }
                }

                PostRoot resultPosts = await ApiServices.GetPostsAsync("","",User.UserId.ToString(), "",5,false); 
 
                if (resultPosts.Status == "success")
                {
                    foreach (Post item in resultPosts.ListPosts)
                    {
                        ListPosts.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in either request shows one generic alert; any prizes already added
                // stay in the list.
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                Crashes.TrackError(ex, new Dictionary<string, string> { { "FeedViewModel>OnLoad", ex.StackTrace } });
            }
            finally
            {

                IsBusy = false;
            }
        }
        public Post SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        /// <summary>
        /// Ignores null. Otherwise it either confirms and removes the post or opens it, depending
        /// on IsEditing at the moment of the tap.
        /// </summary>
        async void OnItemSelected(Post item)
        {
            if (item == null)
                return;

            try
            {
                if (IsEditing)
                {
                    if (await Shell.Current.DisplayAlert("Editar", "Deseja remover esta fotografia?", "Sim", "Não"))
                    {
                        // The post leaves the local list only after the server reports "success";
                        // otherwise the server's message is shown and the list is unchanged.
                        Result result = await ApiServices.RemovePhotoAsync(item.FeedId.ToString(), User.UserId.ToString());

                        if (string.Equals(result.Status, "success"))
                        {
                            ListPosts.Remove(item);
                        }
                        else
                        {
                            await Shell.Current.DisplayAlert("Erro", result.Message, "OK");
                        }
                    }
                }
                else
                {
                    // The values are escaped, so an & or = inside them can't split the query.
                    await Shell.Current.GoToAsync($"{nameof(PhotoPage)}?{nameof(PhotoViewModel.Imagem)}={WebUtility.UrlEncode(item.Imagem)}&{nameof(PhotoViewModel.QuantityOfLikes)}={item.QuantityOfLikes}" +
                        $"&{nameof(PhotoViewModel.Categoria)}={WebUtility.UrlEncode(item.Categoria)}&{nameof(PhotoViewModel.DataCriacao)}={WebUtility.UrlEncode(item.DataCriacao)}");
                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erro", "Por favor tente mais tarde.", "OK");
                Crashes.TrackError(ex, new Dictionary<string, string> { { "ProfileViewModel>OnItemSelected", ex.StackTrace } });
            }
            // Runs after every path, errors included, so the selection is cleared after each tap.
            SelectedItem = null;
        }

        private User user;

        public User User
        {
            get => user;
            set => SetProperty(ref user, value);
        }

        /// <summary>
        /// Offers edit mode or logout. Cancelling, dismissing or any other result does nothing.
        /// </summary>
        async void OnToolbar()
        {
            string action = await Shell.Current.DisplayActionSheet(
                    "",
                   "Cancelar",
                    null,
                    "Editar",
                    "Terminar Sessão");

            try
            {
                if (string.Equals(action, "Terminar Sessão"))
                {
                    bool choice = await Shell.Current.CurrentPage.DisplayAlert("Terminar Sessão", "Deseja terminar a sessão?", "Sim", "Não");

                    if (choice)
                    {
                        //remove user from device
                        Preferences.Clear();
                        // EmptyAll deletes every entry in the MonkeyCache barrel, not only entries
                        // for this user.
                        Barrel.Current.EmptyAll();
                        // Replacing MainPage with a new AppShell discards the current shell
                        // together with its navigation stack.
                        Application.Current.MainPage = new AppShell();
                    }
                }
                else if (string.Equals(action, "Editar"))
                {
                    IsEditing = !IsEditing;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "ProfileViewModel>OnToolbar", ex.StackTrace } });
            }
        }

        private bool isEditing;

        /// <summary>
        /// While true, tapping a post offers to remove it instead of opening it.
        /// </summary>
        public bool IsEditing
        {
            get => isEditing;
            set => SetProperty(ref isEditing, value);
        }
    }
}

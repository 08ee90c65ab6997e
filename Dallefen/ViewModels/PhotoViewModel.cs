/*
 * Shows one photo's details, which arrive as four string query values under the same names as the
 * properties, through the QueryProperty attributes above the class. Each value sits in a plain
 * backing field behind a property that goes through SetProperty. BackCommand leaves the page, and
 * an analytics event marks each time the view model is constructed.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dallefen.ViewModels
{
    /// <summary>
    /// Every query value is received as a string, including QuantityOfLikes, which is shown exactly
    /// as given and never parsed as a number.
    /// </summary>
    [QueryProperty(nameof(Imagem), nameof(Imagem))]
    [QueryProperty(nameof(QuantityOfLikes), nameof(QuantityOfLikes))]
    [QueryProperty(nameof(Categoria), nameof(Categoria))]
    [QueryProperty(nameof(DataCriacao), nameof(DataCriacao))]
    public class PhotoViewModel : BaseViewModel
    {
        #region Commands

        public Command BackCommand { get; }

        #endregion Commands

        public PhotoViewModel()
        {
            Title = "Photo";

            // The ".." route moves one level back in the Shell navigation stack, returning to the
            // page that opened this one.
            BackCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
            Analytics.TrackEvent("Opened Page", new Dictionary<string, string> {
                { "Page", "PhotoPage" }
            });
        }

        #region Properties

        private string imagem;
        /// <summary>
        /// The QueryProperty attributes bind the query parameters by property name, so renaming a
        /// property also changes the query key that route strings must use.
        /// </summary>
        public string Imagem
        {
            get => imagem;
            set => SetProperty(ref imagem, value);
        }

        private string quantityOfLikes;
        public string QuantityOfLikes
        {
            get => quantityOfLikes;
            set => SetProperty(ref quantityOfLikes, value);
        }

        private string categoria;
        public string Categoria
        {
            get => categoria;
            set => SetProperty(ref categoria, value);
        }

        private string dataCriacao;
        public string DataCriacao
        {
            get => dataCriacao;
            set => SetProperty(ref dataCriacao, value);
        }

        #endregion Properties
    }
}

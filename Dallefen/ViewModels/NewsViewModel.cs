/*
 * Holds the fields of one news item for its detail page. Shell fills Imagem, DataCriacao and
 * Descricao from query keys with the same names, which InformationViewModel builds when a news
 * item is selected. BackCommand returns to the previous page.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dallefen.ViewModels
{
    /// <summary>
    /// Each attribute maps a query key to the property of the same name, so renaming a property
    /// also changes the key the route must supply.
    /// </summary>
    [QueryProperty(nameof(Imagem), nameof(Imagem))]
    [QueryProperty(nameof(DataCriacao), nameof(DataCriacao))]
    [QueryProperty(nameof(Descricao), nameof(Descricao))]
    public class NewsViewModel : BaseViewModel
    {
        #region Commands

        public Command BackCommand { get; }

        #endregion Commands

        public NewsViewModel()
        {
            Title = "News";

            // The ".." route goes back one level in Shell's navigation stack.
            BackCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
            Analytics.TrackEvent("Opened Page", new Dictionary<string, string> {
                { "Page", "NewsPage" }
            });
        }

        #region Properties

        private string imagem;
        public string Imagem
        {
            get => imagem;
            set => SetProperty(ref imagem, value);
        }

        private string dataCriacao;
        public string DataCriacao
        {
            get => dataCriacao;
            set => SetProperty(ref dataCriacao, value);
        }

        private string descricao;
        public string Descricao
        {
            get => descricao;
            set => SetProperty(ref descricao, value);
        }

        #endregion Properties
    }
}

/*
 * Holds three strings, Imagem, Descricao and Regulamento, which Shell navigation fills from query
 * parameters of the same names. It offers a BackCommand that moves one level up the Shell stack.
 * Creating the view model logs an App Center "Opened Page" event tagged ContestPage.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace Dallefen.ViewModels
{
    /// <summary>
    /// Shell assigns each of these properties from the query parameter of the same name once
    /// navigation completes, so their values arrive after the constructor has run.
    /// </summary>
    [QueryProperty(nameof(Imagem), nameof(Imagem))]
    [QueryProperty(nameof(Descricao), nameof(Descricao))]
    [QueryProperty(nameof(Regulamento), nameof(Regulamento))]
    public class ContestViewModel : BaseViewModel
    {
        #region Public Properties

        /// <summary>
        /// BackCommand
        /// </summary>
        public Command BackCommand { get; }

        #endregion Public Properties

        #region Private Variables

        private string imagem;
        private string descricao;
        private string regulamento;

        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// Default construct for ContestViewModel
        /// </summary>
        public ContestViewModel()
        {
            Title = "News";


            BackCommand = new Command(async () =>
            {
                // ".." is relative Shell navigation that pops the current page and returns to the
                // one that pushed it.
                await Shell.Current.GoToAsync("..");

            });
            // The event's "Page" property tells this page apart from the other pages that log the
            // same "Opened Page" event.
            Analytics.TrackEvent("Opened Page", new Dictionary<string, string>
            {
                { "Page", "ContestPage" }
            });
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// imagem
        /// </summary>
        public string Imagem
        {
            get => imagem;
            set => SetProperty(ref imagem, value);
        }

        /// <summary>
        /// descricao
        /// </summary>
        public string Descricao
        {
            get => descricao;
            set => SetProperty(ref descricao, value);
        }


        /// <summary>
        /// regulamento
        /// </summary>
        public string Regulamento
        {
            get => regulamento;
            set => SetProperty(ref regulamento, value);
        }
        #endregion Public Properties
    }
}

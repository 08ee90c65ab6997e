/*
 * One entry of PrizeRoot.ListPrize, read from the server's JSON reply.
 */
namespace Dallefen.Models
{
    public class Prize
    {
        public string PremioDescricao { get; set; }
        public string ConcursoTitulo { get; set; }
    }
}

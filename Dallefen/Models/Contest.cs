/*
 * One entry of ContestRoot.ListContest, filled by JsonConvert from the server's reply.
 */
namespace Dallefen.Models
{
    public class Contest
    {
        public string Titulo { get; set; }
        public string Imagem { get; set; }
        public string Descricao { get; set; }
        public string Regulamento { get; set; }
    }
}

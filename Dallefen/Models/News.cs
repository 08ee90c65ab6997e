/*
 * One entry of NewsRoot.ListNews; DataCriacao is kept as the server's text, unparsed.
 */
namespace Dallefen.Models
{
    public class News
    {
        public string Titulo { get; set; }
        public string Imagem { get; set; }
        public string DataCriacao { get; set; }
        public string Descricao { get; set; }
    }
}

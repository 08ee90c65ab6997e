/*
 * The signed-in user, as LoginRoot.User carries it in the login reply.
 */
namespace Dallefen.Models
{
    public class User
    {
        public int UserId { get; set; }
        public string UserNome { get; set; }
        public string Embarcacao { get; set; }
        public string AvatarEmbarcacao { get; set; }
    }
}

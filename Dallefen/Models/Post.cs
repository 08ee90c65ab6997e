using System.Collections.Generic;
using Xamarin.Essentials;

namespace Dallefen.Models
{
    /// <summary>
    /// A published photo. Likes holds the ids of the users who liked it; the count and whether the
    /// signed-in user is among them are worked out from it.
    /// </summary>
    public class Post
    {
        public int FeedId { get; set; }
        public string UserNome { get; set; }
        public string AvatarEmbarcacao { get; set; }
        public string DataCriacao { get; set; }
        public string Categoria { get; set; }
        public string Imagem { get; set; }
        public List<int> Likes { get; set; } = new List<int>();

        public int QuantityOfLikes => Likes.Count;

        public bool IsLiked => Likes.Contains(Preferences.Get("UserId", 0));
    }
}

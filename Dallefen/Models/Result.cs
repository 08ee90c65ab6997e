/*
 * Reply shapes for ApiServices: each Root class adds to Result's Status and Message the one list
 * or object its call returns, and JsonConvert fills whichever of these the JSON carries, leaving
 * the rest null, so a failed reply usually has a null list.
 */
using System.Collections.Generic;

namespace Dallefen.Models
{
    /// <summary>
    /// Every server reply: Status is "success" when the request worked, otherwise Message says why.
    /// </summary>
    public class Result
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }

    public class CategoryRoot : Result
    {
        public List<Category> ListCategory { get; set; }
    }

    public class PostRoot : Result
    {
        public List<Post> ListPosts { get; set; }
    }

    public class LoginRoot : Result
    {
        public User User { get; set; }
    }

    public class PrizeRoot : Result
    {
        public List<Prize> ListPrize { get; set; }
    }

    public class NewsRoot : Result
    {
        public List<News> ListNews { get; set; }
    }

    public class ContestRoot : Result
    {
        public List<Contest> ListContest { get; set; }
    }
}

/*
 * Drives a signed-in app through the feed and checks both the rendered text and the server's JSON.
 * Likes, filtering and refresh are driven by taps. The last test calls ApiServices.GetPostsAsync
 * directly to show that the posts list is served from a cache until a refresh is asked for. Each
 * test builds its own Session, so the server starts from its seed every time.
 */
using Dallefen.Services;

namespace Dallefen.Tests
{
    /// <summary>The feed, its refresh, its filter and likes, and the posts cache under it.</summary>
    public class FeedTests
    {
        [Fact]
        public void FeedShowsPostsAndTheHeartTogglesTheLike()
        {
            using var session = new Session();
            var screen = session.SignIn();
            Assert.Contains("Ana Costa\n    10/12/2026\n    Paisagem\n    image: " + session.Api + "images/post3.png", screen);

            // [9] is the heart of post 2, which nobody likes yet.
            Assert.Contains("[9] (E80C){#FFC4C4C4}  0 gostos", screen);
            // One tap likes post 2 as the signed-in user: the heart turns blue, the count goes to
            // 1, and the server lists user 1 in Likes.
            Assert.Contains("[9] (E80C){#FF009FE3}  1 gostos", session.Screen.Tap("9"));
            Assert.Contains("\"Likes\":[1]", session.Get("posts?feedId=2"));

            // A second tap on the same heart removes the like again, on screen and on the server.
            Assert.Contains("[9] (E80C){#FFC4C4C4}  0 gostos", session.Screen.Tap("9"));
            Assert.Contains("\"Likes\":[]", session.Get("posts?feedId=2"));
        }

        [Fact]
        public void FilterOffersTheCategoriesAndTodos()
        {
            using var session = new Session();
            session.SignIn();
            Assert.Contains("sheet \"Filtro\": [Todos][Pesca][Paisagem][Embarcações][Cancelar]", session.Screen.Tap("(E808)"));

            // Choosing Pesca keeps only the post dated 01/12/2026, and the posts of both other
            // categories leave the screen.
            var screen = session.Screen.Answer("Pesca");
            Assert.Contains("01/12/2026", screen);
            Assert.DoesNotContain("Paisagem", screen);
            Assert.DoesNotContain("Embarcações", screen);

            session.Screen.Tap("(E808)");
            screen = session.Screen.Answer("Todos");
            Assert.Contains("Paisagem", screen);
            Assert.Contains("Embarcações", screen);
        }

        [Fact]
        public void FeedAsksForTheCategoriesTheStartCouldNotLoad()
        {
            // The server is down at launch, so the categories cannot load. The alert is dismissed
            // and the server started before signing in. The filter sheet still lists every
            // category, so the feed must have fetched them itself.
            using var session = new Session(serverUp: false);
            session.Launch().Answer("OK");
            session.StartServer();
            session.Screen.Type("NIF", "123456789");
            session.Screen.Type("Senha", "Senha1234");
            Assert.DoesNotContain("alert", session.Screen.Tap("Entrar"));
            Assert.Contains("sheet \"Filtro\": [Todos][Pesca][Paisagem][Embarcações][Cancelar]", session.Screen.Tap("(E808)"));
        }

        [Fact]
        public void PullToRefreshBringsNewPostsFromTheServer()
        {
            using var session = new Session();
            session.SignIn();
            // User 2 removes post 3 directly on the server. Render still shows the list already
            // loaded; only the pull-to-refresh fetches the list without it.
            session.Post("remove", ("feedId", "3"), ("userId", "2"));

            Assert.Contains("Ana Costa", session.Screen.Render());
            Assert.DoesNotContain("Ana Costa", session.Screen.Refresh());
        }

        [Fact]
        public async Task PostsAreCachedUntilARefresh()
        {
            using var session = new Session();
            session.SignIn();
            session.Post("like", ("feedId", "2"), ("userId", "2"));

            // The like above went straight to the server. With false as the last argument, the
            // call returns the list loaded at sign-in, where post 2 still has no likes. With true,
            // it fetches again and shows user 2's like.
            var cached = await ApiServices.GetPostsAsync("", "", "", "", 5, false);
            Assert.Empty(cached.ListPosts.Single(p => p.FeedId == 2).Likes);
            var fresh = await ApiServices.GetPostsAsync("", "", "", "", 5, true);
            Assert.Equal(new[] { 2 }, fresh.ListPosts.Single(p => p.FeedId == 2).Likes);
        }
    }
}

/*
 * Checks the signed-in user's profile: the header, prizes, own photos and a photo's detail page,
 * then removal in edit mode and logout. Removal is checked both on screen and against the server's
 * post list, including when the server stops mid-edit. One test calls ApiServices.RemovePhotoAsync
 * directly to show the server refusing a post owned by another user.
 */
using Dallefen.Services;

namespace Dallefen.Tests
{
    /// <summary>The profile, its photos, their removal, and logout.</summary>
    public class ProfileTests
    {
        [Fact]
        public void ProfileShowsTheUserPrizesAndPostsAndOpensAPhoto()
        {
            using var session = new Session();
            session.SignIn();
            var screen = session.Screen.Tap("Perfil");
            Assert.Contains("João Silva\nMaré Alta\n", screen);
            Assert.Contains("1º Lugar\n  Concurso de Fotografia Marítima 2025", screen);
            Assert.Contains("images/post2.png", screen);
            // post3 belongs to another user, so it must not appear among this user's photos.
            Assert.DoesNotContain("images/post3.png", screen);

            screen = session.Screen.Select("post1.png");
            Assert.Contains("route: //ProfilePage/PhotoPage", screen);
            // The photo page shows post 1's category, date and like count, with the blue heart the
            // feed uses for a liked post.
            Assert.Contains("Pesca\n01/12/2026\n(E80C){#FF009FE3}  1 gostos", screen);
            Assert.Contains("route: //ProfilePage\n", session.Screen.Tap("Voltar"));
        }

        [Fact]
        public void EditingRemovesAPhotoFromTheServerAndTheList()
        {
            using var session = new Session();
            session.SignIn();
            session.Screen.Tap("Perfil");
            // The E807 button opens a sheet offering Editar and Terminar Sessão.
            session.Screen.Tap("(E807)");
            Assert.Contains("button \"Guardar\"", session.Screen.Answer("Editar"));

            Assert.Contains("alert \"Editar\": Deseja remover esta fotografia? [Sim][Não]", session.Screen.Select("post1.png"));
            var screen = session.Screen.Answer("Sim");
            Assert.DoesNotContain("post1.png", screen);
            // The server's full post list no longer holds feed 1.
            Assert.DoesNotContain("\"FeedId\":1", session.Get("posts"));

            // With the server stopped, removing post2 fails with an error alert, and the photo is
            // still listed after OK.
            session.StopServer();
            session.Screen.Select("post2.png");
            Assert.Contains("alert \"Erro\": Por favor tente mais tarde. [OK]", session.Screen.Answer("Sim"));
            Assert.Contains("post2.png", session.Screen.Answer("OK"));

            // Guardar leaves edit mode, so its button disappears.
            Assert.DoesNotContain("button \"Guardar\"", session.Screen.Tap("Guardar"));
        }

        [Fact]
        public async Task RemovalIsRefusedToAnotherUser()
        {
            using var session = new Session();
            session.Launch();
            // The app is launched but nobody signs in. User 1 asks to remove post 3, which user 2
            // owns, and the server refuses and keeps it.
            var result = await ApiServices.RemovePhotoAsync("3", "1");
            Assert.Equal("Só pode remover as suas fotografias.", result.Message);
            Assert.Contains("\"FeedId\":3", session.Get("posts"));
        }

        [Fact]
        public void LogoutClearsTheUserAndTheCacheAndReturnsToTheLoginPage()
        {
            using var session = new Session();
            session.SignIn();
            session.Screen.Tap("Perfil");
            session.Screen.Tap("(E807)");
            Assert.Contains("alert \"Terminar Sessão\": Deseja terminar a sessão? [Sim][Não]", session.Screen.Answer("Terminar Sessão"));
            Assert.Contains("route: //LoginPage", session.Screen.Answer("Sim"));

            // Logout removes the NIF from preferences and empties the app's data folder. The next
            // launch stops at the login page instead of signing in.
            Assert.DoesNotContain("123456789", session.File("files/preferences.json"));
            Assert.Empty(Directory.GetFiles(Path.Combine(session.Device, "data", "dallefen")));
            Assert.Contains("route: //LoginPage", session.Launch().Render());
        }
    }
}

/*
 * Checks the start-up and sign-in paths. These cover the login page and category load, a server
 * that is down, stored credentials, field and password errors, automatic sign-in on the next
 * launch, and the forced change of a temporary password. Stored data is read back from the
 * preferences and secure-storage files in the device folder. The server is asked directly which
 * password it accepts.
 */
namespace Dallefen.Tests
{
    /// <summary>Start, sign in, automatic sign-in, temporary password.</summary>
    public class SignInTests
    {
        [Fact]
        public void StartOpensTheLoginPageAndLoadsTheCategories()
        {
            using var session = new Session();
            var screen = session.Launch().Render();
            Assert.Contains("route: //LoginPage", screen);
            Assert.Contains("entry \"NIF\"", screen);

            session.SignIn();
            // The categories loaded at start fill the category picker on the publish page.
            Assert.Contains("picker \"Escolha a categoria\":  (Pesca | Paisagem | Embarcações)", session.Screen.Tap("Publicar"));
        }

        [Fact]
        public void StartWithTheServerDownShowsAnError()
        {
            using var session = new Session(serverUp: false);
            // A launch with the server down renders the error alert straight away.
            Assert.Contains("alert \"Erro\": Por favor tente mais tarde. [OK]", session.Launch().Render());
        }

        [Fact]
        public void SignInOpensTheFeedAndStoresTheUserAndCredentials()
        {
            using var session = new Session();
            var screen = session.SignIn();
            Assert.Contains("route: //FeedPage", screen);
            Assert.Contains("João Silva", screen);

            // Preferences hold the NIF and Maré Alta but not the password, which is found in
            // secure storage.
            var preferences = session.File("files/preferences.json");
            Assert.Contains("123456789", preferences);
            Assert.Contains("Maré Alta", preferences);
            Assert.DoesNotContain("Senha1234", preferences);
            Assert.Contains("Senha1234", session.File("files/secure-storage.json"));
        }

        [Fact]
        public void SignInRefusesAnEmptyFieldAndAWrongPassword()
        {
            using var session = new Session();
            // An empty password gives the required-fields alert.
            var screen = session.SignIn(password: "");
            Assert.Contains("alert \"Erro\": Todos os campos são obrigatórios [OK]", screen);
            session.Screen.Answer("OK");

            session.Screen.Type("NIF", "123456789");
            session.Screen.Type("Senha", "errada99");
            screen = session.Screen.Tap("Entrar");
            // A wrong password leaves the app on the login page with this alert.
            Assert.Contains("alert \"Erro\": NIF ou senha incorretos. [OK]", screen);
            Assert.Contains("route: //LoginPage", screen);
        }

        [Fact]
        public void NextStartSignsInAutomatically()
        {
            using var session = new Session();
            session.SignIn();

            // Launching again in the same device folder signs in with the stored credentials and
            // goes straight to the feed.
            var screen = session.Launch().Render();
            Assert.Contains("route: //FeedPage", screen);
        }

        [Fact]
        public void TemporaryPasswordIsChangedThenUsedForTheAutomaticSignIn()
        {
            using var session = new Session();
            // A temporary password routes to ResetPasswordPage, showing the NIF in a disabled
            // field.
            var screen = session.SignIn("987654321", "Temp0000");
            Assert.Contains("route: //LoginPage/ResetPasswordPage", screen);
            Assert.Contains("987654321 (disabled)", screen);

            session.Screen.Type("Nova Senha", "mar2027abc");
            session.Screen.Type("Confirmar Senha", "mar2027abc");
            Assert.Contains("route: //FeedPage", session.Screen.Tap("Alterar"));
            // The server now accepts the new password for this NIF.
            Assert.Contains("\"success\"", session.Post("login", ("nif", "987654321"), ("password", "mar2027abc")));

            Assert.DoesNotContain("mar2027abc", session.File("files/preferences.json"));
            Assert.Contains("mar2027abc", session.File("files/secure-storage.json"));
            // The new password replaces the stored one, so the next launch signs in automatically.
            Assert.Contains("route: //FeedPage", session.Launch().Render());
        }

        [Fact]
        public void NewPasswordMustFollowTheRulesAndMatch()
        {
            using var session = new Session();
            session.SignIn("987654321", "Temp0000");
            // Compared with the accepted mar2027abc, these are shorter, have no digit, have no
            // lower-case letter, or hold a space. Each must be refused.
            foreach (var invalid in new[] { "mar2027", "marazulxx", "MARAZUL27", "mar azul27" })
            {
                session.Screen.Type("Nova Senha", invalid);
                session.Screen.Type("Confirmar Senha", invalid);
                Assert.Contains("Senha inválida.", session.Screen.Tap("Alterar"));
                session.Screen.Answer("OK");
            }

            session.Screen.Type("Nova Senha", "mar2027abc");
            session.Screen.Type("Confirmar Senha", "mar2027abd");
            Assert.Contains("alert \"Erro\": As senhas não são idênticas. [OK]", session.Screen.Tap("Alterar"));
            // After the refusals, the server still answers resetpassword for the temporary
            // password, so nothing was changed there.
            Assert.Contains("\"resetpassword\"", session.Post("login", ("nif", "987654321"), ("password", "Temp0000")));
        }
    }
}

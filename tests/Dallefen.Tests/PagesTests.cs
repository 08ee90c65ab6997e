/*
 * Checks the help, information and settings pages by tapping through them and reading the rendered
 * text. That text includes the current route and any intent the app hands to the phone. Tapping
 * Voltar returns to the page each one was pushed from. Contact and site buttons are checked only
 * by the intent action and URI they open.
 */
namespace Dallefen.Tests
{
    /// <summary>Help, information and settings.</summary>
    public class PagesTests
    {
        [Fact]
        public void HelpHandsTheContactsToThePhoneAndGoesBack()
        {
            using var session = new Session();
            session.Launch();
            // The help link on the login page pushes HelpPage on top of LoginPage.
            Assert.Contains("route: //LoginPage/HelpPage", session.Screen.Tap("Quer registar-se? Esqueceu-se da senha?"));

            Assert.Contains("opened: android.intent.action.DIAL tel:+351900000000", session.Screen.Tap("Telefonar"));
            Assert.Contains("opened: android.intent.action.SENDTO smsto:+351900000000", session.Screen.Tap("SMS"));
            Assert.Contains("opened: android.intent.action.VIEW https://wa.me/+351900000000", session.Screen.Tap("WhatsApp"));
            Assert.Contains("opened: android.intent.action.SENDTO mailto:geral@support.example android.intent.extra.SUBJECT=Ajuda", session.Screen.Tap("Email"));
            // The trailing newline makes the check fail if any page is still pushed after
            // //LoginPage.
            Assert.Contains("route: //LoginPage\n", session.Screen.Tap("Voltar"));
        }

        [Fact]
        public void InformationListsNewsAndContestsAndOpensThem()
        {
            using var session = new Session();
            session.SignIn();
            var screen = session.Screen.Tap("Informação");
            Assert.Contains("Abertura da época da sardinha", screen);

            // Selecting a news title opens NewsPage under InformationPage, showing that item's
            // date.
            screen = session.Screen.Select("Abertura da época da sardinha");
            Assert.Contains("route: //InformationPage/NewsPage", screen);
            Assert.Contains("02/12/2026", screen);
            Assert.Contains("route: //InformationPage\n", session.Screen.Tap("Voltar"));
            // The body text must keep its ampersand exactly as written.
            Assert.Contains("Coletes & balsas salva-vidas passam", session.Screen.Select("Novas regras de segurança a bordo"));
            session.Screen.Tap("Voltar");

            // The Concursos tab lists the contests. Selecting one shows its description, and
            // ContestPage shows its rules.
            Assert.Contains("Concurso Mar dos Açores", session.Screen.Tap("Concursos"));
            Assert.Contains("Aberto a todos os associados & familiares. As fotografias", session.Screen.Select("Concurso Mar dos Açores"));
            session.Screen.Tap("Voltar");
            screen = session.Screen.Select("Concurso de Fotografia Marítima 2026");
            Assert.Contains("route: //InformationPage/ContestPage", screen);
            Assert.Contains("Regulamento\nCada associado pode publicar", screen);
            session.Screen.Tap("Voltar");

            // The button labelled with glyph E80A opens the IPMA maritime bulletin in the browser.
            Assert.Contains("opened: android.intent.action.VIEW https://www.ipma.pt/pt/maritima/boletins/fq.jsp?var=az65", session.Screen.Tap("(E80A)"));
        }

        [Fact]
        public void SettingsOpenTheSitesTheHelpAndShowTheVersion()
        {
            using var session = new Session();
            session.SignIn();
            var screen = session.Screen.Tap("Definições");
            Assert.Contains("Versão 1.0", screen);

            // DrameVex and BrariZa Solutions both open the same site, and Ajuda pushes HelpPage
            // under SettingsPage instead of LoginPage.
            Assert.Contains("opened: android.intent.action.VIEW https://dallefen.example/termos-e-condicoes", session.Screen.Tap("Termos e Condições"));
            Assert.Contains("opened: android.intent.action.VIEW https://brariza.example/", session.Screen.Tap("DrameVex"));
            Assert.Contains("opened: android.intent.action.VIEW https://brariza.example/", session.Screen.Tap("BrariZa Solutions"));
            Assert.Contains("route: //SettingsPage/HelpPage", session.Screen.Tap("Ajuda"));
        }
    }
}

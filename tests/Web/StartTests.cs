/*
 * Starts a web app with limited modules and checks what the log-on page reports about missing
 * settings in several authentication modes and how it refuses keys. It also checks the signed-in
 * menu, its submenus and info, and the refusal for a user without rights. The app is restarted
 * with new settings between the checks.
 */
using Logistyka.Web;
using Logistyka.Web.Models;
using Xunit;

namespace Tests.Web
{
    /// <summary>
    /// The start of the web app: its log-on page in each authentication mode, the licence check,
    /// and the menu behind the log-on with its terminal's info.
    /// </summary>
    [Collection("Worm")]
    public sealed class StartTests
    {
        /// <summary>
        /// Replaces the settings and restarts the app, so the next page reflects only the new
        /// settings.
        /// </summary>
        private static void Restart(WebApp app, string settings)
        {
            app.SetSettings(settings);
            app.Restart();
        }

        [Fact]
        public void LogOnSaysWhatSettingsLackRefusesForWantOfALicenceAndTheMenuStandsBehindIt()
        {
            using (var app = new WebApp("web_start", 5200, "[General]\nAllowedModules = Issue;Location\n"))
            {
                Assert.Contains("Niewypełniony prefix kodu użytkownika Produkcji", app.Get("Account/LogOn"));

                // every key is refused, and the ERP's licence company must exist when its number is set
                var refused = app.Post("Account/LogOn", "userHash", "ABCDEF12345");
                Assert.Contains("Wprowadź klucz w Settings.ini - LicenceKey", refused);

                // Priroren is allowed on the config but is missing from the app's AllowedModules,
                // and the menu leaves it out. MenuInfo's "@(2 + 5)" is rendered as 7.
                var terminal = new DeviceConfig("Terminal 1") { AllowedModules = Modules.Issue | Modules.Location | Modules.Priroren, MenuInfo = "Zmiana: @(2 + 5)" };
                Assert.True(terminal.Save().Succeed);
                Assert.True(new Device("127.0.0.1") { ConfigId = terminal.Id }.Save().Succeed);
                var user = app.CreateUser("kierownik");
                app.SignIn(user);
                var menu = app.Get("Home/Index");
                Assert.Contains("Lokalizacje", menu);
                Assert.DoesNotContain("Linia Priroren", menu);
                Assert.Contains("<div>Zmiana: 7</div>", menu);
                Assert.Contains("Przesunięcie LIFO", app.Get("Home/Submenu?category=Location"));
                Assert.Contains("/WorkOrderIssue/Issue?documentType=ZP&type=Waste", app.Get("Home/Submenu?category=Issue"));
                Assert.Contains("web_start@127.0.0.1", app.Get("Home/About"));
                // A user created without rights is refused the settings page, and the test then
                // signs the first user back in.
                app.SignIn(app.CreateUser("operator", withRights: false));
                Assert.Contains("Nie masz uprawnień do tej funkcji.", app.Get("Settings/Parameters"));
                app.SignIn(user);

                Restart(app, "[General]\nAuthenticationMode = Predefined\nEmployeeAuthenticationMode = IdWithPrefix\n[Enova]\nLicenceNumber = 123-456\n");
                Assert.Contains("Niewypełniony login użytkownika Produkcji (Settings.ini => ManufactureUserLogin)", app.Get("Account/LogOn"));
                Assert.Contains("Nie znaleziono licencji Enova o numerze seryjnym = 123-456", app.Post("Account/LogOn", "userHash", "ABCDEF12345"));
                Restart(app, "[General]\nAuthenticationMode = Employee\n");
                Assert.Contains("Niewypełniony prefix kodu pracownika Produkcji", app.Get("Account/LogOn"));

                // After logging out, asking for the menu lands the browser on the log-on page.
                app.Get("Account/LogOut");
                app.Get("Home/Index");
                Assert.EndsWith("/Account/LogOn", app.LastUri.AbsolutePath);
            }
        }
    }
}

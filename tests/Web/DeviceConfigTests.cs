using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Xunit;

namespace Tests.Web
{
    [Collection("Worm")]
    public sealed class DeviceConfigTests
    {
        /// <summary>The rendered info is on the menu of the started program (StartTests).</summary>
        [Fact]
        public void ABrokenMenuInfoShowsItsCompileError()
        {
            RazorTemplateManager.Config();
            var config = new DeviceConfig { MenuInfo = "Zmiana: @(1 +" };

            Assert.StartsWith("Błąd kompilacji: ", config.MenuInfoFormated);
        }
    }
}

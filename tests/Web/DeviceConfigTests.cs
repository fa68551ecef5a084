using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Xunit;

namespace Tests.Web
{
    [Collection("Worm")]
    public sealed class DeviceConfigTests
    {
        [Fact]
        public void MenuInfoIsRenderedAsRazorAndABrokenOneShowsItsError()
        {
            RazorTemplateManager.Config();
            var config = new DeviceConfig { MenuInfo = "Zmiana: @(1 + 2)" };

            Assert.Equal("Zmiana: 3", config.MenuInfoFormated);
            config.MenuInfo = "Zmiana: @(1 +";
            Assert.StartsWith("Błąd kompilacji: ", config.MenuInfoFormated);
        }
    }
}

using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Tests
{
    [Collection("site")]
    public class StartTests
    {
        private readonly Site _site;

        public StartTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public async Task The_host_installs_the_plugin_lists_it_and_hands_out_one_registration()
        {
            var settingService = _site.Services.GetRequiredService<ISettingService>();
            var settings = await _site.SettingsAsync();
            Assert.Equal(7, settings.EstimateDeliveryDateOffset);
            // The installation must have stored this key for all stores even when its value is
            // empty.
            Assert.True(await settingService.SettingExistsAsync(settings, s => s.ProductReviewsCode, 0));
            Assert.Equal("1234567", settings.MerchantCenterID);
            // Installing the plugin creates the log folder.
            Assert.True(Directory.Exists(Path.GetDirectoryName(_site.LogFilePath)));

            var admin = await _site.SignInAsync(1);
            Assert.Contains($"<a href=\"{Site.Configure}\">Configure</a>", await admin.GetStringAsync("/Admin/Plugin/List"));

            // Two resolutions returning the same instance mean the plugin is registered once for
            // the whole host.
            Assert.Same(_site.Services.GetRequiredService<TestDataPlugin>(), _site.Services.GetRequiredService<TestDataPlugin>());
        }
    }
}

using System.Threading.Tasks;
using Xunit;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Tests
{
    [Collection("site")]
    public class WarningTests
    {
        private readonly Site _site;

        public WarningTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public async Task The_expired_trial_is_a_system_warning_only_while_the_plugin_is_enabled()
        {
            var admin = await _site.SignInAsync(1);

            // Enabled is set here because the shared fixture may hold any value from an earlier
            // test.
            await _site.SetAsync("Enabled", true);
            Assert.Contains("Warning: MelveVo.Plugin.Misc.GoogleCustomerReviews: The trial period of Google Customer Reviews is over.",
                await admin.GetStringAsync("/Admin/Common/Warnings"));

            await _site.SetAsync("Enabled", false);
            // This checks for the system name, so no other warning of this plugin may show either.
            Assert.DoesNotContain(PluginDefaults.SystemName, await admin.GetStringAsync("/Admin/Common/Warnings"));
        }
    }
}

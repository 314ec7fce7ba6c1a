using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.GoogleCustomerReviews;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Tests
{
    /// <summary>
    /// The host stand-in started on the tests' own seed, with the plugin installed. EngineContext.Current
    /// is static, so every test runs in this one collection.
    /// </summary>
    public class Site : WebApplicationFactory<Program>
    {
        public const string Configure = "/Admin/GoogleCustomerReviewsSettings/Configure";

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // The host reads its data from this file instead of its own seed, so the ids used in
            // the tests refer to it.
            builder.UseSetting("seed", Path.Combine(AppContext.BaseDirectory, "seed.json"));
        }

        public async Task<HttpClient> SignInAsync(int customerId)
        {
            // Redirects are not followed, so tests can assert on them. The client keeps cookies,
            // so the sign-in below holds for later requests.
            var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            await client.GetAsync($"/login/{customerId}");
            return client;
        }

        /// <summary>
        /// storeId 0 writes the all-stores value. Keys take the settings class name as prefix.
        /// </summary>
        public Task SetAsync(string property, object value, int storeId = 0) =>
            Services.GetRequiredService<ISettingService>().SetSettingAsync("GoogleCustomerReviewsSettings." + property, value, storeId);

        public Task<GoogleCustomerReviewsSettings> SettingsAsync(int storeId = 0) =>
            Services.GetRequiredService<ISettingService>().LoadSettingAsync<GoogleCustomerReviewsSettings>(storeId);

        public string LogFilePath => Path.Combine(Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath, "Plugins/MelveVo/Logs/GoogleCustomerReviews_log.txt");
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}

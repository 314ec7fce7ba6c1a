using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Logger;
using Xunit;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Tests
{
    [Collection("site")]
    public class ConfigureTests
    {
        private readonly Site _site;

        public ConfigureTests(Site site)
        {
            _site = site;
        }

        /// <summary>Posts the settings form, with the antiforgery token of the page, and these fields.</summary>
        private static async Task<HttpResponseMessage> SaveAsync(HttpClient client, params (string Name, string Value)[] fields)
        {
            var page = await client.GetStringAsync(Site.Configure);
            var form = new List<KeyValuePair<string, string>>
            {
                new("__RequestVerificationToken", Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value),
                new("EstimateDeliveryDateOffset", "7")
            };
            foreach (var (name, value) in fields)
                form.Add(new(name, value));
            return await client.PostAsync(Site.Configure, new FormUrlEncodedContent(form));
        }

        [Fact]
        public async Task The_page_shows_the_lists_a_stored_value_and_the_licence_notice()
        {
            await _site.SetAsync("LanguageCode", "de");
            var page = await (await _site.SignInAsync(1)).GetStringAsync(Site.Configure);

            Assert.Contains("<option selected=\"selected\" value=\"de\">de</option>", page);
            Assert.Contains("<option value=\"en_US\">en_US</option>", page);
            Assert.Contains("name=\"CheckedWidgetZones\" value=\"orderdetails_page_bottom\"", page);
            Assert.Contains("value=\"TOP_LEFT_DIALOG\">TOP_LEFT_DIALOG</option>", page);
            Assert.Contains("<label for=\"MerchantCenterID\">Merchant Center ID</label>", page);
            Assert.Contains("The trial period is over.", page);
        }

        [Fact]
        public async Task A_save_stores_the_form_with_the_offset_and_zone_rules()
        {
            var response = await SaveAsync(await _site.SignInAsync(1), ("MerchantCenterID", "555"), ("EstimateDeliveryDateOffset", "-3"),
                ("CheckedWidgetZones", "checkout_completed_bottom"), ("CheckedWidgetZones", "orderdetails_page_bottom"), ("OptInStyle", "BOTTOM_TRAY"));

            Assert.Contains("The settings have been saved.", await response.Content.ReadAsStringAsync());
            var settings = await _site.SettingsAsync();
            Assert.Equal("555", settings.MerchantCenterID);
            Assert.Equal(OptInStyle.BOTTOM_TRAY, settings.OptInStyle);
            // The posted -3 comes after the leading 7 (see SaveAsync), and 7 is what must end up
            // stored.
            Assert.Equal(7, settings.EstimateDeliveryDateOffset);
            // Checked zones are joined with Environment.NewLine, with one after the last zone as
            // well.
            Assert.Equal("checkout_completed_bottom" + Environment.NewLine + "orderdetails_page_bottom" + Environment.NewLine, settings.WidgetZones);
        }

        [Fact]
        public async Task At_a_store_scope_only_the_overridden_settings_keep_a_value_of_their_own()
        {
            await _site.SetAsync("LanguageCode", "de");
            await _site.SetAsync("LanguageCode", "fr", 2);
            var admin = await _site.SignInAsync(4);
            // This stores store 2 as customer 4's scope, so the save below applies to store 2
            // only.
            await admin.GetAsync("/Admin/Setting/ChangeStoreScopeConfiguration/2");

            await SaveAsync(admin, ("MerchantCenterID", "999"), ("MerchantCenterID_OverrideForStore", "true"), ("LanguageCode", "es"));

            var store = await _site.SettingsAsync(2);
            Assert.Equal("999", store.MerchantCenterID);
            Assert.NotEqual("999", (await _site.SettingsAsync()).MerchantCenterID);
            // The "fr" written for store 2 above is gone after the save because LanguageCode was
            // posted without an override flag. Store 2 therefore reads the all-stores "de".
            Assert.Equal("de", store.LanguageCode);
        }

        [Fact]
        public async Task The_debug_log_is_downloaded_then_cleared()
        {
            // This writes the log file directly, so the download does not depend on any page
            // having logged first.
            await new ZENDATRALogger(true).LogMessageAsync("a line of the debug log");
            var admin = await _site.SignInAsync(1);

            var download = await admin.GetAsync("/Admin/GoogleCustomerReviewsSettings/GetLogFile");
            Assert.Equal("text/plain", download.Content.Headers.ContentType.MediaType);
            Assert.Contains("a line of the debug log", await download.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.Redirect, (await admin.GetAsync("/Admin/GoogleCustomerReviewsSettings/ClearLogFile")).StatusCode);
            var again = await admin.GetAsync("/Admin/GoogleCustomerReviewsSettings/GetLogFile");
            // Once the file is cleared, GetLogFile has nothing to send and redirects back to the
            // settings page.
            Assert.Equal(Site.Configure, again.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task A_customer_who_is_not_an_admin_is_refused_and_saves_nothing()
        {
            var customer = await _site.SignInAsync(2);

            Assert.Equal(HttpStatusCode.Forbidden, (await customer.GetAsync(Site.Configure)).StatusCode);
            // This post carries no antiforgery token. The refusal and the unchanged value together
            // show that nothing was stored.
            var post = await customer.PostAsync(Site.Configure, new FormUrlEncodedContent(new Dictionary<string, string> { ["MerchantCenterID"] = "666" }));
            Assert.Equal(HttpStatusCode.Forbidden, post.StatusCode);
            Assert.NotEqual("666", (await _site.SettingsAsync()).MerchantCenterID);
        }
    }
}

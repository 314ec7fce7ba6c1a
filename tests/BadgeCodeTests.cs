using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Tests
{
    [Collection("site")]
    public class BadgeCodeTests
    {
        /// <summary>
        /// Each bracketed placeholder is replaced per order, so the expected strings below read as
        /// "code", GTIN, order number, total.
        /// </summary>
        private const string Code = "code [GTIN] [ORDER_NO] [TOTAL_PRICE]";
        private readonly Site _site;

        public BadgeCodeTests(Site site)
        {
            _site = site;
        }

        /// <summary>A page of the shop, with the plugin set up for both zones, as the customer sees it.</summary>
        private async Task<string> PageAsync(int customerId, string path, string productReviewsCode = "", bool enabled = true, bool displayBadge = false)
        {
            // The site fixture is shared, so every setting the pages depend on is written again
            // before each request rather than left from another test.
            await _site.SetAsync("Enabled", enabled);
            // Zones are stored one per line, each line ending in a line break.
            await _site.SetAsync("WidgetZones", "checkout_completed_bottom\r\norderdetails_page_bottom\r\n");
            await _site.SetAsync("EstimateDeliveryDateOffset", 7);
            await _site.SetAsync("ProductReviewsCode", productReviewsCode);
            await _site.SetAsync("EnabledGoogleProductReviews", true);
            await _site.SetAsync("showDebugInfo", true);
            await _site.SetAsync("DisplayBadge", displayBadge);
            await _site.SetAsync("BadgePosition", BadgePosition.BOTTOM_LEFT);
            return await (await _site.SignInAsync(customerId)).GetStringAsync(path);
        }

        [Fact]
        public async Task The_checkout_completed_page_carries_the_order_values()
        {
            var page = await PageAsync(2, "/checkout/completed/1", displayBadge: true);

            Assert.Contains("\"order_id\": \"1\"", page);
            Assert.Contains("\"email\": \"jane@example.com\"", page);
            Assert.Contains("\"delivery_country\": \"DE\"", page);
            Assert.Contains("\"estimated_delivery_date\": \"2026-01-09\"", page);
            Assert.Contains("\"position\": \"BOTTOM_LEFT\"", page);
        }

        [Fact]
        public async Task The_product_reviews_code_takes_the_last_valid_gtin_and_the_others_are_logged()
        {
            // Deleting the log first means the assertion at the end sees only what these three
            // pages wrote.
            File.Delete(_site.LogFilePath);

            Assert.Contains("code 96385074 1 34.50", await PageAsync(2, "/checkout/completed/1", Code));
            Assert.Contains("code 0036000291452 3 12.00", await PageAsync(2, "/orderdetails/3", Code));
            Assert.Contains("code 4006381333931 4 5.00", await PageAsync(2, "/orderdetails/4", Code));
            // The rejected GTIN is logged, not shown, and the page still renders with the last
            // valid one.
            Assert.Contains("Invalid GTIN value for product #Gadget", File.ReadAllText(_site.LogFilePath));
        }

        [Fact]
        public async Task An_order_picked_up_in_store_has_no_delivery_date_and_the_badge_is_off_while_not_displayed()
        {
            // The default displayBadge of false is what keeps "ratingbadge" out of this page.
            var page = await PageAsync(2, "/orderdetails/2");

            Assert.Contains("\"order_id\": \"2\"", page);
            Assert.DoesNotContain("estimated_delivery_date", page);
            Assert.DoesNotContain("ratingbadge", page);
        }

        [Fact]
        public async Task A_customer_without_e_mail_gets_no_code()
        {
            // Customer 3 in the seed is the one without an e-mail address.
            Assert.DoesNotContain("surveyoptin", await PageAsync(3, "/checkout/completed/1"));
        }

        [Fact]
        public async Task A_disabled_plugin_gives_no_code()
        {
            Assert.DoesNotContain("surveyoptin", await PageAsync(2, "/checkout/completed/1", enabled: false));
        }
    }
}

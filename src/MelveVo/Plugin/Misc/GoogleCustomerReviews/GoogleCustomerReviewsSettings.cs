using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    public class GoogleCustomerReviewsSettings : ISettings
    {
        public bool Enabled { get; set; }
        public string MerchantCenterID { get; set; }
        public OptInStyle OptInStyle { get; set; }
        public int EstimateDeliveryDateOffset { get; set; }
        public string LanguageCode { get; set; }
        public bool DisplayBadge { get; set; }
        public BadgePosition BadgePosition { get; set; }
        /// <summary>
        /// The zones the widget shows in, one per line.
        /// </summary>
        public string WidgetZones { get; set; }
        public bool EnabledGoogleProductReviews { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Product reviews code with [GTIN], [ID], [COUNTRY_CODE], [TOTAL_PRICE], [ORDER_NO] and
        /// [ESTIMATED_SHIPPING_DATE] placeholders; while empty, the opt-in code is shown instead.
        /// </summary>
        public string ProductReviewsCode { get; set; }
    }
}

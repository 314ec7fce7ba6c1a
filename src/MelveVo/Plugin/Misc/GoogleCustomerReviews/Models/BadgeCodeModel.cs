using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Models
{
    public record BadgeCodeModel : BaseNopModel
    {
        public string MerchantCenterID { get; set; }
        public int OrderId { get; set; }
        public string CustomerEmail { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// yyyy-MM-dd; null for an order picked up in store.
        /// </summary>
        public string EstimatedDeliveryDate { get; set; }
        public string OptInStyle { get; set; }
        public string LanguageCode { get; set; }
        public bool DisplayBadge { get; set; }
        public string BadgePosition { get; set; }
        /// <summary>
        /// True while no product reviews code is set: the opt-in code is shown instead.
        /// </summary>
        public bool EnabledOptInModuleCode { get; set; }
        public string ProductReviewsCode { get; set; }
    }
}

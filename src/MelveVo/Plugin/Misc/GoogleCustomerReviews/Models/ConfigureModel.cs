/*
 * Carries the plugin's settings between the admin configuration page and its controller. Most
 * settings have a matching _OverrideForStore flag, which works with ActiveStoreScopeConfiguration
 * in nopCommerce's pattern for saving a value for one store instead of for all stores. The
 * constructor creates the Available lists empty, so a view can loop over them before anything
 * fills them.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Models
{
    public class ConfigureModel : BaseNopModel
    {
        public ConfigureModel()
        {
            AvailableBadgePositions = new List<SelectListItem>();
            AvailableWidgetZones = new List<string>();
            AvailableOptInStyles = new List<SelectListItem>();
            AvailableLanguages = new List<SelectListItem>();
        }
        /// <summary>
        /// Holds the id of the store whose settings are being edited; in nopCommerce, 0 means the
        /// shared all-stores scope.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.Enabled")]
        public bool Enabled { get; set; }
        public bool Enabled_OverrideForStore { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.MerchantCenterID")]
        public string MerchantCenterID { get; set; }
        public bool MerchantCenterID_OverrideForStore { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.OptInStyle")]
        public string OptInStyle { get; set; }
        public bool OptInStyle_OverrideForStore { get; set; }
        /// <summary>
        /// These are the options offered on the page for OptInStyle.
        /// </summary>
        public IList<SelectListItem> AvailableOptInStyles { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.EstimateDeliveryDateOffset")]
        public int EstimateDeliveryDateOffset { get; set; }
        public bool EstimateDeliveryDateOffset_OverrideForStore { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.LanguageCode")]
        public string LanguageCode { get; set; }
        public bool LanguageCode_OverrideForStore { get; set; }
        public IList<SelectListItem> AvailableLanguages { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.DisplayBadge")]
        public bool DisplayBadge { get; set; }
        public bool DisplayBadge_OverrideForStore { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.BadgePosition")]
        public string BadgePosition { get; set; }
        public bool BadgePosition_OverrideForStore { get; set; }
        public IList<SelectListItem> AvailableBadgePositions { get; set; }
        public string WidgetZones { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.WidgetZones")]
        public IList<string> AvailableWidgetZones { get; set; }
        /// <summary>
        /// These are the zones ticked on the page; an array property can bind as null when no box
        /// is ticked.
        /// </summary>
        public string[] CheckedWidgetZones { get; set; }
        /// <summary>
        /// One flag covers the whole set of checked zones, not each zone on its own.
        /// </summary>
        public bool CheckedWidgetZones_OverrideForStore { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.EnabledGoogleProductReviews")]
        public bool EnabledGoogleProductReviews { get; set; }
        public bool EnabledGoogleProductReviews_OverrideForStore { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.SerialNumber")]
        public string SerialNumber { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.StoreUrl")]
        public string StoreUrl { get; set; }
        /// <summary>
        /// It has no display-name attribute, so it gets no resource label like the fields above.
        /// </summary>
        public bool IsRegisted { get; set; }
    }
}

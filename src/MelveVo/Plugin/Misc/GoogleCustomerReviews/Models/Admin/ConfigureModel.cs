/*
 * Carries the plugin's admin configuration form between controller and view. Each editable setting
 * sits beside a matching boolean flag with an _OverrideForStore suffix, and
 * ActiveStoreScopeConfiguration travels with them. Labels come from locale resource keys through
 * the display-name attributes. The Available lists hold the options a view can offer for the
 * matching fields.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Models.Admin
{
    public record ConfigureModel : BaseNopModel
    {
        #region Constructors

        /// <summary>
        /// Every option list starts empty, so a view can enumerate them without null checks even if
        /// no options are added. AvailableWidgetZones holds plain strings, not select items.
        /// </summary>
        public ConfigureModel()
        {
            AvailableBadgePositions = new List<SelectListItem>();
            AvailableWidgetZones = new List<string>();
            AvailableOptInStyles = new List<SelectListItem>();
            AvailableLanguages = new List<SelectListItem>();

        }

        #endregion

        #region Properties

        /// <summary>
        /// A plain integer with no attribute or override flag of its own, kept next to the
        /// per-setting override flags.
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

        /// <summary>
        /// WidgetZones is a single string, while the chosen zones travel separately in
        /// CheckedWidgetZones. The label attribute sits on AvailableWidgetZones rather than on
        /// either of them.
        /// </summary>
        public string WidgetZones { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.WidgetZones")]
        public IList<string> AvailableWidgetZones { get; set; }

        /// <summary>
        /// Only this array, not WidgetZones, has an override flag.
        /// </summary>
        public string[] CheckedWidgetZones { get; set; }
        public bool CheckedWidgetZones_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.EnabledGoogleProductReviews")]
        public bool EnabledGoogleProductReviews { get; set; }
        public bool EnabledGoogleProductReviews_OverrideForStore { get; set; }
        
        /// <summary>
        /// None of the properties from here down have an _OverrideForStore companion.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.SerialNumber")]
        public string SerialNumber { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GoogleCustomerReviews.Settings.StoreUrl")]
        public string StoreUrl { get; set; }
        /// <summary>
        /// IsRegisted has neither a display-name attribute nor an override flag.
        /// </summary>
        public bool IsRegisted { get; set; }
        #endregion
    }
}

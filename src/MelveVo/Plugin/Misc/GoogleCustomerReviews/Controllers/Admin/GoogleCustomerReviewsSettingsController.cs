/*
 * Serves the admin settings page for the plugin's customer-review options. The GET Configure
 * action loads the settings for the active store scope into a ConfigureModel. It fills the option
 * lists from two XML files in the plugin folder and from the OptInStyle and BadgePosition enums,
 * and marks which fields have store-level overrides. The POST Configure action copies the form
 * back and normalizes a few values, saves two fields at the all-stores level and the rest as
 * overridable per store, clears the settings cache, refreshes `_testData`, and then rebuilds the
 * page by calling the GET action. Two more actions clear or download the log kept by
 * `_zendatraLogger`, and every action first checks the ManageSettings permission.
 */
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Xml;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Logger;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Customers;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Controllers.Admin
{
    /// <summary>
    /// Limits the controller to admin users in the Admin area; antiforgery tokens are validated on
    /// unsafe verbs such as POST, not on GET.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    [AutoValidateAntiforgeryToken]
    public class GoogleCustomerReviewsSettingsController : BasePluginController
    {
        #region Fields

        private readonly IStoreService _storeService;
        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// Source of IsExpired, IsRegisted and StoreUrl for the page, and refreshed after each
        /// save.
        /// </summary>
        private readonly TestDataPlugin _testData;
        /// <summary>
        /// Backs the ClearLogFile and GetLogFile actions.
        /// </summary>
        private readonly ZENDATRALogger _zendatraLogger;
        #endregion

        #region Ctor

        public GoogleCustomerReviewsSettingsController(IStoreService storeService,
            ISettingService settingService,
            IPermissionService permissionService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IStoreContext storeContext)
        {
            _storeService = storeService;
            _settingService = settingService;
            _permissionService = permissionService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _storeContext = storeContext;
            // Built here instead of being resolved from the container, so each controller instance
            // gets its own pair.
            _testData = new TestDataPlugin();
            _zendatraLogger = new ZENDATRALogger(false);
        }

        #endregion

        #region Utilities
        /// <summary>
        /// Returns the text nodes of an XML file in the plugin folder, in document order.
        /// Any failure is logged and yields the entries read so far, possibly an empty list, so the
        /// page still renders.
        /// </summary>
        private async Task<IList<string>> ReadXmlFile(string filename)
        {
            IList<string> values = new List<string>();
            string filePath = "";
            try
            {
                // The path is built by plain string concatenation of PluginDefaults.Folder and the
                // file name, then mapped to a physical path.
                filePath = EngineContext.Current.Resolve<INopFileProvider>().MapPath(PluginDefaults.Folder + filename);
                using XmlTextReader xmlTextReader = new XmlTextReader(filePath);
                // With no resolver, the reader does not fetch external resources such as DTDs or
                // external entities that the file refers to.
                xmlTextReader.XmlResolver = null;
                while (xmlTextReader.Read())
                {
                    // Only Text nodes are kept, so element names, attributes, CDATA and whitespace
                    // nodes are skipped; for example, <l>en</l><l>de</l> yields "en", "de".
                    if (xmlTextReader.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        values.Add(xmlTextReader.Value); 
                    }
                };
                
            }
            catch (Exception ex)
            {
                // Only the exception is logged, not filePath, and the method carries on and
                // returns whatever was collected before the failure.
                await EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>().ErrorAsync(ex.Message, ex);
            }

            return values;
        }

        /// <summary>
        /// For example, "Configure" becomes "~/Plugins/MelveVo.Tracker/Views/Configure.cshtml".
        /// </summary>
        private string GetViewPath(string path)
        {
            return $"~/Plugins/MelveVo.Tracker/Views/{path}.cshtml";
        }

        /// <summary>
        /// The flag defaults to true, so the message is kept for the next request and also survives
        /// a redirect.
        /// </summary>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Queues at most one error message: the expired message takes precedence, the unregistered
        /// one shows only when not expired, and nothing is shown when registered and not expired.
        /// </summary>
        private async Task ShowMsg()
        {

            if (_testData.IsExpired)
            {
                string msg = await _localizationService.GetResourceAsync("ZENDATRA.Tracker.TrialExpired");
                ErrorNotification(msg, true);
            }
            else if (!_testData.IsRegisted)
            {
                ErrorNotification(await _localizationService.GetResourceAsync("ZENDATRA.Tracker.Trial"), true);
            }
        }

        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // Awaited on every page load, before ShowMsg looks up its resource strings.
            await InstallLocaleResources.UpdateAsync();

            //load settings for a chosen store scope
            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // A scope of 0 means all stores; a positive value loads the values seen by that store,
            // with store overrides applied.
            GoogleCustomerReviewsSettings googleCustomerReviewsSettings = await _settingService.LoadSettingAsync<GoogleCustomerReviewsSettings>(storeScope);

            // OptInStyle and BadgePosition are not copied here; the view gets them through the
            // Selected flags of the lists built below. A null WidgetZones becomes an empty string.
            ConfigureModel configureModel = new ConfigureModel
            {
                Enabled = googleCustomerReviewsSettings.Enabled,
                MerchantCenterID = googleCustomerReviewsSettings.MerchantCenterID,
                EstimateDeliveryDateOffset = googleCustomerReviewsSettings.EstimateDeliveryDateOffset,
                LanguageCode = googleCustomerReviewsSettings.LanguageCode,
                DisplayBadge = googleCustomerReviewsSettings.DisplayBadge,
                WidgetZones = googleCustomerReviewsSettings.WidgetZones ?? "",
                EnabledGoogleProductReviews = googleCustomerReviewsSettings.EnabledGoogleProductReviews,
                SerialNumber = googleCustomerReviewsSettings.SerialNumber,
                showDebugInfo = googleCustomerReviewsSettings.showDebugInfo,
            };
            configureModel.ActiveStoreScopeConfiguration = storeScope;
            configureModel.IsRegisted = _testData.IsRegisted;
            configureModel.StoreUrl = _testData.StoreUrl;

            // If languages.xml cannot be read, the list is empty and no language appears selected.
            foreach (string languageCode in await ReadXmlFile("languages.xml"))
            {
                configureModel.AvailableLanguages.Add(new SelectListItem { Text = languageCode, Value = languageCode, Selected = languageCode == googleCustomerReviewsSettings.LanguageCode });
            }

            foreach (string widgetZone in await ReadXmlFile("widgetzones.xml"))
            {
                configureModel.AvailableWidgetZones.Add(widgetZone);
            }

            // Text and Value both hold the enum member name, which lets the POST action turn it
            // back with Enum.Parse.
            foreach (OptInStyle optInStyle in Enum.GetValues(typeof(OptInStyle)))
            {
                configureModel.AvailableOptInStyles.Add(new SelectListItem { Text = optInStyle.ToString(), Value = optInStyle.ToString(), Selected = optInStyle == googleCustomerReviewsSettings.OptInStyle });
            }

            foreach (BadgePosition badgePosition in Enum.GetValues(typeof(BadgePosition)))
            {
                configureModel.AvailableBadgePositions.Add(new SelectListItem { Text = badgePosition.ToString(), Value = badgePosition.ToString(), Selected = badgePosition == googleCustomerReviewsSettings.BadgePosition });
            }

            // Override flags are only looked up for a specific store; in the all-stores scope they
            // keep their defaults. showDebugInfo and SerialNumber get no flag because they are
            // always saved for store 0.
            if (storeScope > 0)
            {
                configureModel.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.Enabled, storeScope);
                configureModel.MerchantCenterID_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.MerchantCenterID, storeScope);
                configureModel.OptInStyle_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.OptInStyle, storeScope);
                configureModel.LanguageCode_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.LanguageCode, storeScope);
                configureModel.EstimateDeliveryDateOffset_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.EstimateDeliveryDateOffset, storeScope);
                configureModel.DisplayBadge_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.DisplayBadge, storeScope);
                configureModel.BadgePosition_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.BadgePosition, storeScope);
                configureModel.CheckedWidgetZones_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.WidgetZones, storeScope);
                configureModel.EnabledGoogleProductReviews_OverrideForStore = await _settingService.SettingExistsAsync(googleCustomerReviewsSettings, x => x.EnabledGoogleProductReviews, storeScope);
            }

            // Runs after the model is built but before rendering, so the messages appear on this
            // same response.
            await ShowMsg();

            return View(GetViewPath("Configure"), configureModel);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigureModel model)
        {
            GoogleCustomerReviewsSettings googleCustomerReviewsSettings = null;
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // An invalid model does not save anything; the page is rebuilt from the stored
            // settings, not from the posted values.
            if (!ModelState.IsValid)
                return await Configure();

            //load settings for a chosen store scope
            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            googleCustomerReviewsSettings = await _settingService.LoadSettingAsync<GoogleCustomerReviewsSettings>(storeScope);

            //save settings
            googleCustomerReviewsSettings.Enabled = model.Enabled;
            googleCustomerReviewsSettings.MerchantCenterID = model.MerchantCenterID;
            googleCustomerReviewsSettings.EstimateDeliveryDateOffset = model.EstimateDeliveryDateOffset;
            googleCustomerReviewsSettings.LanguageCode = model.LanguageCode;
            googleCustomerReviewsSettings.DisplayBadge = model.DisplayBadge;
            googleCustomerReviewsSettings.EnabledGoogleProductReviews = model.EnabledGoogleProductReviews;
            googleCustomerReviewsSettings.showDebugInfo = model.showDebugInfo;
            // A null or empty serial number is stored as "", and any other value is trimmed.
            googleCustomerReviewsSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();

            // Only negative values are replaced: -3 becomes 7, while 0 is kept.
            if (googleCustomerReviewsSettings.EstimateDeliveryDateOffset < 0)
                googleCustomerReviewsSettings.EstimateDeliveryDateOffset = 7;

            // An empty value leaves the stored enum unchanged; a name that is not a member of the
            // enum makes Enum.Parse throw.
            if (!string.IsNullOrEmpty(model.BadgePosition))
                googleCustomerReviewsSettings.BadgePosition = (BadgePosition)Enum.Parse(typeof(BadgePosition), model.BadgePosition);
            if (!string.IsNullOrEmpty(model.OptInStyle))
                googleCustomerReviewsSettings.OptInStyle = (OptInStyle)Enum.Parse(typeof(OptInStyle), model.OptInStyle);

            // Zones are joined by newlines and followed by one trailing newline: ["a","b"] becomes
            // "a\nb\n" on a system whose newline is "\n", while null or an empty array gives "".
            string checkedWidgetZones = model.CheckedWidgetZones == null ? "" : string.Join(Environment.NewLine, model.CheckedWidgetZones);
            googleCustomerReviewsSettings.WidgetZones = checkedWidgetZones + (string.IsNullOrWhiteSpace(checkedWidgetZones) ? "" : Environment.NewLine);

            // These two are written with store id 0 whatever scope is active, so they are shared
            // by all stores; the false argument skips the per-call cache clear.
            await _settingService.SaveSettingAsync(googleCustomerReviewsSettings, x => x.showDebugInfo, 0, false);
            await _settingService.SaveSettingAsync(googleCustomerReviewsSettings, x => x.SerialNumber, 0, false);

            // In the all-stores scope each value is saved globally. In a store scope, a true flag
            // saves a store value; a false flag makes nopCommerce remove the store value so that
            // the global one applies. The cache is cleared once after the last call.
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.MerchantCenterID, model.MerchantCenterID_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.OptInStyle, model.OptInStyle_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.LanguageCode, model.LanguageCode_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.EstimateDeliveryDateOffset, model.EstimateDeliveryDateOffset_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.DisplayBadge, model.DisplayBadge_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.BadgePosition, model.BadgePosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(googleCustomerReviewsSettings, x => x.EnabledGoogleProductReviews, model.EnabledGoogleProductReviews_OverrideForStore, storeScope, false);

            //now clear settings cache
            await _settingService.ClearCacheAsync();

            // Runs after the save and the cache clear, and before the GET action copies IsRegisted
            // and StoreUrl into the model.
            await _testData.RefreshRegisterAsync();

            // Persisted, so it is shown together with any message that ShowMsg adds during the
            // rebuild.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"), true);

            // The GET action's result is returned directly instead of redirecting, so its
            // permission check and model building run again within this request.
            return await Configure();
        }

        /// <summary>
        /// Empties the plugin log and then redirects to the settings page in the Admin area.
        /// </summary>
        public async Task<IActionResult> ClearLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            _zendatraLogger.ClearLogFile();

            return RedirectToAction("Configure", "GoogleCustomerReviewsSettings", new { area = AreaNames.Admin });
        }

        /// <summary>
        /// Sends the log as a text/plain download named after the log file; a null read sends the
        /// user back to the settings page, while an empty non-null array still downloads an empty
        /// file.
        /// </summary>
        public async Task<IActionResult> GetLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            byte[] logText = await _zendatraLogger.ReadAllBytesAsync();
            if (logText == null)
                return RedirectToAction("Configure", "GoogleCustomerReviewsSettings", new { area = AreaNames.Admin });

            var filePath = _zendatraLogger.GetLogFilePath();

            return File(logText, "text/plain", Path.GetFileName(filePath));
        }
        #endregion
    }
}

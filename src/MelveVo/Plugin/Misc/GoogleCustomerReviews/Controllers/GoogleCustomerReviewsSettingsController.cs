/*
 * Admin MVC controller for the plugin's nopCommerce settings page. The GET Configure action loads
 * GoogleCustomerReviewsSettings for the active store scope and copies them into a ConfigureModel.
 * It then fills the model's choice lists from the text nodes of two XML data files and from the
 * OptInStyle and BadgePosition enums, and adds per-store override flags when a single store is
 * chosen. The POST action normalizes the posted values and saves two of them for all stores and
 * the rest per store scope. It then clears the settings cache, refreshes registration state and
 * rebuilds the page by calling the GET action. Two further actions empty or download the plugin's
 * log file.
 */
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Logger;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Controllers
{
    /// <summary>
    /// The area and admin attributes only admit admin users; each action also checks the
    /// ManageSettings permission and returns the access-denied view without it.
    /// </summary>
    [Area(AreaNames.Admin)]
    [AuthorizeAdmin]
    public class GoogleCustomerReviewsSettingsController : BasePluginController
    {
        #region Fields

        private readonly IStoreService _storeService;
        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Supplies the registration state (IsExpired, IsRegisted, StoreUrl) shown on the page, and
        /// RefreshRegister, which the POST action calls after saving.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;

        /// <summary>
        /// Gates Message; it starts false, so Message writes nothing until it is set to true.
        /// </summary>
        private bool debugEnabled = false;
        /// <summary>
        /// File logger behind Message, ClearLogFile and GetLogFile; the two log actions work
        /// through its ClearLogFile and GetLogFilePath.
        /// </summary>
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion

        #region Methods

        /// <summary>
        /// Forwards a message to the plugin logger only while debugEnabled is true.
        /// </summary>
        private void Message(string message)
        {
            if (debugEnabled)
            {
                _zendatraLogger.LogMessage(message);
            }
        }

        /// <summary>
        /// Returns the Value of every text node in the file in document order, ignoring element
        /// names and attributes. For example,
        /// &lt;langs&gt;&lt;l&gt;en&lt;/l&gt;&lt;l&gt;de&lt;/l&gt;&lt;/langs&gt; yields ["en",
        /// "de"]; the caller decides what the strings mean.
        /// </summary>
        private IList<string> ReadXmlFile(string path)
        {
            IList<string> values = new List<string>();
            // The caller passes a path starting with "/", and prefixing "~" makes it app-relative
            // before it is mapped to a physical path.
            var filePath = EngineContext.Current.Resolve<INopFileProvider>().MapPath("~" + path);

            try
            {
                // With XmlResolver null, external DTDs and entities referenced by the file are not
                // fetched.
                using (XmlReader reader = new XmlTextReader(filePath) { XmlResolver = null })
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Text:
                                values.Add(reader.Value);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or malformed file is logged, not thrown. The caller gets whatever
                // values were read before the error, possibly an empty list.
                var logger = EngineContext.Current.Resolve<ILogger>();
                if (logger != null)
                    logger.Error(ex.Message, ex);
            }

            return values;        
        }

        /// <summary>
        /// Builds the plugin's view path, e.g. "Configure" becomes
        /// "~/Plugins/ZENDATRA.GoogleCustomerReviews/Views/Configure.cshtml".
        /// </summary>
        private string GetViewPath(string viewName)
        {
            return "~/Plugins/ZENDATRA.GoogleCustomerReviews/Views/" + viewName + ".cshtml";
        }
        /// <summary>
        /// Shows at most one error: the expired check runs first and returns, so an expired plugin
        /// never also shows the registration error.
        /// </summary>
        private void ShowErrorNotifications()
        {

            #region show errors
            if (_testDataPlugin.IsExpired)
            {
                ErrorNotification(_localizationService.GetResource("Plugins.ZENDATRA.GCR.Configuration.ErrorExpired"), true);
                return;
            }

            if (!_testDataPlugin.IsRegisted)
            {
                ErrorNotification(_localizationService.GetResource("Plugins.ZENDATRA.GCR.Configuration.ErrorRegistration"), true);
                return;
            }

            #endregion
        }

        #endregion
        #region Methods

        public IActionResult Configure()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // Updates the plugin's locale resources from its folder on every load of the page,
            // before any GetResource lookup below.
            new InstallLocaleResources("~/Plugins/ZENDATRA.GoogleCustomerReviews/", false).Update();

            // load settings for active store scope
            var storeScope = this._storeContext.ActiveStoreScopeConfiguration;
            // A scope of 0 means all stores. For a positive scope, nopCommerce returns that
            // store's value where one exists and the shared value otherwise.
            var googleCustomerReviewsSettings = this._settingService.LoadSetting<GoogleCustomerReviewsSettings>(storeScope);

            // WidgetZones is turned from null into "" so the view always gets a string; OptInStyle
            // and BadgePosition reach the view only through the select lists built below.
            var model = new ConfigureModel
            {
                Enabled = googleCustomerReviewsSettings.Enabled,
                MerchantCenterID = googleCustomerReviewsSettings.MerchantCenterID,
                EstimateDeliveryDateOffset = googleCustomerReviewsSettings.EstimateDeliveryDateOffset,
                LanguageCode = googleCustomerReviewsSettings.LanguageCode,
                DisplayBadge = googleCustomerReviewsSettings.DisplayBadge,
                WidgetZones = googleCustomerReviewsSettings.WidgetZones ?? "",
                EnabledGoogleProductReviews = googleCustomerReviewsSettings.EnabledGoogleProductReviews,
                SerialNumber = googleCustomerReviewsSettings.SerialNumber,
                showDebugInfo = googleCustomerReviewsSettings.showDebugInfo
            };

            model.ActiveStoreScopeConfiguration = storeScope;
            // Registration state and store URL come from _testDataPlugin, not from the stored
            // settings.
            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;

            // Each text value in this file becomes one language option. It is marked selected when
            // it equals the saved LanguageCode exactly, so a saved code not in the file leaves
            // nothing selected.
            using (var it = ReadXmlFile("/Plugins/ZENDATRA.GoogleCustomerReviews/Data/GoogleCustomerReviews.xml").GetEnumerator())
            {
                while(it.MoveNext())
                {
                    var languageCode = it.Current;
                    model.AvailableLanguages.Add(new SelectListItem
                    {
                        Text = languageCode,
                        Value = languageCode,
                        Selected = languageCode == googleCustomerReviewsSettings.LanguageCode
                    });
                }
            }

            // Widget zone names are kept as plain strings; the view compares them against the
            // saved pipe-separated WidgetZones.
            using (var it = this.ReadXmlFile("/Plugins/ZENDATRA.GoogleCustomerReviews/Data/GoogleCustomerReviewsProducts.xml").GetEnumerator())
            {
                while (it.MoveNext())
                {
                    var widgetZone = it.Current;
                    model.AvailableWidgetZones.Add(widgetZone);
                }

            }

            // One option per OptInStyle member, using the member name as both text and value; the
            // POST action parses that name back with Enum.Parse.
            using (var it = Enum.GetValues<OptInStyle>().AsEnumerable().GetEnumerator())
            {
                while (it.MoveNext())
                {
                    var optInStyle = it.Current;
                    model.AvailableOptInStyles.Add(new SelectListItem
                    {
                        Text = optInStyle.ToString(),
                        Value = optInStyle.ToString(),
                        Selected = optInStyle == googleCustomerReviewsSettings.OptInStyle
                    });
                }
            }

            using (var it = Enum.GetValues<BadgePosition>().AsEnumerable().GetEnumerator())
            {
                while (it.MoveNext())
                {
                    var badgePosition = it.Current;
                    model.AvailableBadgePositions.Add(new SelectListItem
                    {
                        Text = badgePosition.ToString(),
                        Value = badgePosition.ToString(),
                        Selected = badgePosition == googleCustomerReviewsSettings.BadgePosition
                    });
                }
            }

            // Override flags are only meaningful for a single store. Each one records whether that
            // store has its own stored value for the field, which the view uses to tick the
            // per-store checkboxes.
            if (storeScope > 0)
            {
                model.Enabled_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.Enabled, storeScope);
                model.MerchantCenterID_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.MerchantCenterID, storeScope);
                model.OptInStyle_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.OptInStyle, storeScope);
                model.EstimateDeliveryDateOffset_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.EstimateDeliveryDateOffset, storeScope);
                model.BadgePosition_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.BadgePosition, storeScope);
                model.LanguageCode_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.LanguageCode, storeScope);
                model.DisplayBadge_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.DisplayBadge, storeScope);
                model.CheckedWidgetZones_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.WidgetZones, storeScope);
                model.EnabledGoogleProductReviews_OverrideForStore = _settingService.SettingExists(googleCustomerReviewsSettings, x => x.EnabledGoogleProductReviews, storeScope);

            }

            // Runs after the model is built, so the page still renders when the plugin is expired
            // or unregistered.
            ShowErrorNotifications();

            return View(GetViewPath("Configure"), model);
        }

        /// <summary>
        /// Saves the posted settings and redisplays the page.
        /// </summary>
        [HttpPost]
        public IActionResult Configure(ConfigureModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // An invalid model re-runs the GET action, which reloads stored values, so the
            // rejected input is not shown back.
            if (!ModelState.IsValid)
                return Configure();

            // load settings for active store scope
            var storeScope = this._storeContext.ActiveStoreScopeConfiguration;
            // Settings are loaded fresh for the current scope and then overwritten field by field,
            // so fields not posted keep their loaded values.
            var googleCustomerReviewsSettings = this._settingService.LoadSetting<GoogleCustomerReviewsSettings>(storeScope);

            //save settings
            googleCustomerReviewsSettings.Enabled = model.Enabled;
            googleCustomerReviewsSettings.MerchantCenterID = model.MerchantCenterID;
            googleCustomerReviewsSettings.EstimateDeliveryDateOffset = model.EstimateDeliveryDateOffset;
            googleCustomerReviewsSettings.LanguageCode = model.LanguageCode;
            googleCustomerReviewsSettings.DisplayBadge = model.DisplayBadge;
            googleCustomerReviewsSettings.EnabledGoogleProductReviews = model.EnabledGoogleProductReviews;

            googleCustomerReviewsSettings.showDebugInfo = model.showDebugInfo;

            // Null or empty becomes ""; otherwise surrounding whitespace is removed, e.g. " AB12 "
            // is stored as "AB12".
            googleCustomerReviewsSettings.SerialNumber = String.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();

            // A negative offset is replaced by 7, e.g. -3 becomes 7; zero and positive values are
            // kept.
            if(model.EstimateDeliveryDateOffset < 0)
            {
                googleCustomerReviewsSettings.EstimateDeliveryDateOffset = 7;
            }

            // An empty BadgePosition or OptInStyle leaves the loaded value unchanged. A name that
            // is not an enum member makes Enum.Parse throw.
            if (!string.IsNullOrEmpty(model.BadgePosition))
                googleCustomerReviewsSettings.BadgePosition = (BadgePosition)Enum.Parse(typeof(BadgePosition), model.BadgePosition);
            if (!string.IsNullOrEmpty(model.OptInStyle))
                googleCustomerReviewsSettings.OptInStyle = (OptInStyle)Enum.Parse(typeof(OptInStyle), model.OptInStyle);

            // The checked zones are joined with "|" plus a trailing "|", e.g. ["a", "b"] becomes
            // "a|b|"; null or no zones stores "".
            string arrZonesString = "";
            if (model.CheckedWidgetZones != null)
                arrZonesString = string.Join("|", model.CheckedWidgetZones);

            googleCustomerReviewsSettings.WidgetZones = arrZonesString + (!string.IsNullOrWhiteSpace(arrZonesString) ? "|" : "");

            // Debug flag and serial number are always saved for store 0, the all-stores value,
            // whatever scope is active. Passing false skips cache clearing until ClearCache below.
            _settingService.SaveSetting(googleCustomerReviewsSettings, x => x.showDebugInfo, 0, false);
            _settingService.SaveSetting(googleCustomerReviewsSettings, x => x.SerialNumber,0, false);

            // save attribute with active store scope
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            // For each field, nopCommerce saves the value when the override flag is set or the
            // scope is 0, and deletes the store's own value otherwise. A store without the flag
            // therefore falls back to the shared value.
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.MerchantCenterID, model.MerchantCenterID_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.OptInStyle, model.OptInStyle_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.LanguageCode, model.LanguageCode_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.EstimateDeliveryDateOffset, model.EstimateDeliveryDateOffset_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.DisplayBadge, model.DisplayBadge_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.BadgePosition, model.BadgePosition_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(googleCustomerReviewsSettings, x => x.EnabledGoogleProductReviews, model.EnabledGoogleProductReviews_OverrideForStore, storeScope, false);

            //now clear settings cache
            _settingService.ClearCache();

            // Runs after the serial number is saved and before Configure() reads IsRegisted and
            // StoreUrl again.
            _testDataPlugin.RefreshRegister();

            // The notification is kept for the next request, and the page is rebuilt by calling
            // the GET action directly rather than redirecting.
            SuccessNotification(_localizationService.GetResource("Admin.Plugins.Saved"), true);
            return Configure();
        }

        #region Logs

        /// <summary>
        /// Empties the log file through the logger, then redirects to the settings page.
        /// </summary>
        public IActionResult ClearLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            _zendatraLogger.ClearLogFile();

            return RedirectToAction("Configure", "GoogleCustomerReviewsSettings", new { area = AreaNames.Admin });
        }    
        /// <summary>
        /// Sends the whole log file as a text/plain download under its own file name. If the file
        /// does not exist, it redirects to the settings page instead.
        /// </summary>
        public IActionResult GetLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var path = _zendatraLogger.GetLogFilePath();
            if (System.IO.File.Exists(path))
            {
                var buffer = System.IO.File.ReadAllBytes(path);
                return File(buffer, System.Net.Mime.MediaTypeNames.Text.Plain, System.IO.Path.GetFileName(path));
            }

            return RedirectToAction("Configure", "GoogleCustomerReviewsSettings", new { area = AreaNames.Admin });
        }

        #endregion
        #endregion
    }
}

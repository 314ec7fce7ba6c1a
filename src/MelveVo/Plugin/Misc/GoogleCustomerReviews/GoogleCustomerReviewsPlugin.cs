using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Components;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    public class GoogleCustomerReviewsPlugin : BasePlugin, IWidgetPlugin
    {
        private readonly ISettingService _settingService;
        private readonly INopFileProvider _fileProvider;
        private readonly GoogleCustomerReviewsSettings _googleCustomerReviewsSettings;

        public GoogleCustomerReviewsPlugin(ISettingService settingService,
            INopFileProvider fileProvider,
            GoogleCustomerReviewsSettings googleCustomerReviewsSettings)
        {
            _settingService = settingService;
            _fileProvider = fileProvider;
            _googleCustomerReviewsSettings = googleCustomerReviewsSettings;
        }

        /// <summary>
        /// The zones ticked on the settings page while the plugin is enabled; none otherwise.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // Disabled gives no zones, even with zones ticked. Splitting on CR and LF, dropping
            // empty entries and trimming the rest turns "a\r\n b \r\n" into ["a", "b"]. A null
            // list gives no zones.
            IList<string> widgetZones = !_googleCustomerReviewsSettings.Enabled ? new List<string>()
                : (_googleCustomerReviewsSettings.WidgetZones ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Task.FromResult(widgetZones);
        }

        public Type GetWidgetViewComponent(string widgetZone)
        {
            // The zone is not looked at: every zone gets the same badge view component.
            return typeof(GoogleCustomerReviewsBadgeCodeViewComponent);
        }

        public override string GetConfigurationPageUrl()
        {
            return "/Admin/GoogleCustomerReviewsSettings/Configure";
        }

        public override async Task InstallAsync()
        {
            // Only these two values are set. Every other property is saved as a new instance holds
            // it, so installing again overwrites what the admin saved.
            await _settingService.SaveSettingAsync(new GoogleCustomerReviewsSettings
            {
                EstimateDeliveryDateOffset = 7,
                ProductReviewsCode = ""
            });

            // This runs after the settings are saved. A missing or malformed resources.xml throws
            // here and fails the install.
            await InstallLocaleResources.UpdateAsync();

            _fileProvider.CreateDirectory(_fileProvider.MapPath("~/Plugins/MelveVo/Logs/"));

            await base.InstallAsync();
        }
    }
}

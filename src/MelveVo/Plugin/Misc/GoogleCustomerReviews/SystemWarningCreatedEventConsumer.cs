/*
 * Adds a warning to the admin system warnings list when the plugin's settings are enabled and a
 * newly created TestDataPlugin reports IsExpired or not IsRegisted. Handling the event reads the
 * settings, picks at most one localized message and appends a single SystemWarningModel to the
 * event's list. Nothing is added when disabled or when neither check applies.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Logger;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    /// <summary>
    /// Represents an event consumer
    /// </summary>
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly GoogleCustomerReviewsSettings _googleCustomerReviewsSettings;
        
        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService,
            GoogleCustomerReviewsSettings googleCustomerReviewsSettings)
        {
            _localizationService = localizationService;
            _googleCustomerReviewsSettings = googleCustomerReviewsSettings;
        }
        
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            if (!_googleCustomerReviewsSettings.Enabled)
                return;

            var testInformation = "";

            var testDataPlugin = new TestDataPlugin();
            // Expiry is tested first, so an expired instance yields the Title resource even if it
            // is also unregistered; the Unregisted resource is used only when not expired.
            if (testDataPlugin.IsExpired)
            {
                testInformation = await _localizationService.GetResourceAsync("Plugins.Misc.FoxCR.Testing.Title"); 
            }
            else if (!testDataPlugin.IsRegisted)
            {
                testInformation = await _localizationService.GetResourceAsync("Plugins.Misc.FoxCR.Testing.Unregisted");
            }
            // If the chosen resource lookup returns an empty string, no warning is added.
            if (!string.IsNullOrEmpty(testInformation))
            {
                eventMessage.SystemWarnings.Add(new SystemWarningModel
                {
                    Level = SystemWarningLevel.Warning,
                    Text = PluginDefaults.SystemName + ": " + testInformation,
                    DontEncode = true
                });
            }
        }
    }
}

using System.Threading.Tasks;
using MelveVo.Licensing;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    /// <summary>
    /// The plugin's registration: what the licence server says of the saved serial number for the
    /// current store's URL.
    /// </summary>
    public class TestDataPlugin
    {
        private readonly LicenseServer _licenseServer = new LicenseServer();

        public TestDataPlugin()
        {
            RefreshRegisterAsync().GetAwaiter().GetResult();
        }

        public string StoreUrl { get; private set; }

        public bool IsRegisted { get; private set; }

        /// <summary>
        /// Unregistered, and the trial is over.
        /// </summary>
        public bool IsExpired { get; private set; }

        public async Task RefreshRegisterAsync()
        {
            var store = await EngineContext.Current.Resolve<IStoreContext>().GetCurrentStoreAsync();
            var settings = await EngineContext.Current.Resolve<ISettingService>().LoadSettingAsync<GoogleCustomerReviewsSettings>(store.Id);

            StoreUrl = store.Url;
            IsRegisted = await _licenseServer.IsSerialNumberValidAsync(settings.SerialNumber, StoreUrl);
            IsExpired = !IsRegisted && !await _licenseServer.IsTrialActiveAsync(StoreUrl);
        }
    }
}

// Stand-in of the plugin maker's licence server, which cannot be reached from here: it refuses
// every serial number and every trial. Not the maker's own code.
using System.Threading.Tasks;

namespace MelveVo.Licensing
{
    public class LicenseServer
    {
        /// <summary>Whether the serial number is registered for the store's URL: never.</summary>
        public Task<bool> IsSerialNumberValidAsync(string serialNumber, string storeUrl) => Task.FromResult(false);

        /// <summary>Whether the store's URL is within a trial: never.</summary>
        public Task<bool> IsTrialActiveAsync(string storeUrl) => Task.FromResult(false);
    }
}

using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    public static class InstallLocaleResources
    {
        /// <summary>
        /// Adds or updates every locale text of resources.xml in the plugin's folder.
        /// </summary>
        public static async Task UpdateAsync()
        {
            var path = EngineContext.Current.Resolve<INopFileProvider>().MapPath(PluginDefaults.Folder + "resources.xml");
            // Every Resource needs a Name. A missing Name gives a null key and a repeated Name
            // gives a duplicate key. Either makes ToDictionary throw, so no text is written.
            var resources = XDocument.Load(path).Root.Elements("Resource")
                .ToDictionary(resource => (string)resource.Attribute("Name"), resource => resource.Value);

            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(resources);
        }
    }
}

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    public static class PluginDefaults
    {
        public const string SystemName = "MelveVo.Plugin.Misc.GoogleCustomerReviews";

        /// <summary>
        /// The plugin's folder in the host, where its data files ship.
        /// </summary>
        public const string Folder = "~/Plugins/MelveVo.Tracker/";
    }
}

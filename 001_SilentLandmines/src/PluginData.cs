/*
 * Constants used for the plugin attribute, the Harmony instance ID and the log source name.
 */
namespace SilentLandmines
{
    internal static class PluginData
    {
        internal const string ModGUID = "Zallarex.SilentLandmines";
        internal const string ModName = "Zallarex's Silent Landmines";
        internal const string ModVersion = "1.0.0";
    }
}

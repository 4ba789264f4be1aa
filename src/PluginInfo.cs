/*
 * Declares the plugin's identifier, display name and version as constants, plus a static run-state
 * flag other code can read.
 */
namespace BrisaVio
{
    internal static class PluginInfo
    {
        public const string Guid = "evrovia.bindings.selected";
        public const string Name = "Evrovia's Selected Bindings";
        public const string Version = "11.14.0";
    }

    /// <summary>True while a run is loaded.</summary>
    internal static class RunContext
    {
        internal static bool InRun;
    }
}

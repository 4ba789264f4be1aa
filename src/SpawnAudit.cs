/*
 * Writes a single log line with the entry count of each DenizenCatalog pool and
 * LambdaCatalog.Count, as they stand at the moment it is called.
 */
namespace BrisaVio
{
    // Logs the spawn pools the spawners draw from.
    internal static class SpawnAudit
    {
        internal static void LogPools()
        {
            WKLog.Info("Spawn pools: infected=" + DenizenCatalog.Get(DenizenCatalog.Infected).Count
                + " spooky=" + DenizenCatalog.Get(DenizenCatalog.Spooky).Count
                + " small=" + DenizenCatalog.Get(DenizenCatalog.Small).Count
                + " face=" + DenizenCatalog.Get(DenizenCatalog.Face).Count
                + " remains=" + DenizenCatalog.Get(DenizenCatalog.Remains).Count
                + " lambda=" + LambdaCatalog.Count + ".");
        }
    }
}

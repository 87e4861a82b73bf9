/*
 * Returns the catalog description for a stream/function pair, first initializing the catalog with
 * its fallback folder, or "Unknown Message Type" when none exists.
 */
namespace FactoryHostBackEnd.Helpers
{
    /// <summary>Offline SECS-II message description lookup (local catalog only).</summary>
    public static class MessageDescriptionHelper
    {
        public static string GetMessageTypeDescription(int stream, int function)
        {
            MessageDescriptionCatalog.EnsureInitializedForLookup();
            return MessageDescriptionCatalog.TryGet(stream, function) ?? "Unknown Message Type";
        }
    }
}

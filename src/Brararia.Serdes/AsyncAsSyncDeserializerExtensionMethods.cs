/*
 * Wraps an async deserializer so callers that need a blocking IDeserializer can use it.
 */
namespace Brararia.Serdes
{
    public static class AsyncAsSyncDeserializerExtensionMethods
    {
        public static IDeserializer<T> AsSyncOverAsync<T>(this IAsyncDeserializer<T> deserializer)
        {
            return new SyncDeserializerOverAsync<T>(deserializer);
        }
    }
}

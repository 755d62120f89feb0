/*
 * Wraps an async serializer so callers that need a blocking ISerializer can use it.
 */
namespace Brararia.Serdes
{
    public static class AsyncAsSyncSerializerExtensionMethods
    {
        public static ISerializer<T> AsSyncOverAsync<T>(this IAsyncSerializer<T> serializer)
        {
            return new SyncSerializerOverAsync<T>(serializer);
        }
    }
}

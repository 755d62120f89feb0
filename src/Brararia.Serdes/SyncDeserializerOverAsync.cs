/*
 * Adapts an async deserializer to the blocking IDeserializer contract by copying the span into
 * memory, starting the async call with a shared cancellation token and waiting for its result.
 * Configure is forwarded unchanged, and disposal cancels that token, so pending calls see
 * cancellation, then disposes the wrapped deserializer if it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brararia.Serdes
{
    internal class SyncDeserializerOverAsync<T> : IDeserializer<T>, IDisposable
    {
        private bool _disposed;
        private IAsyncDeserializer<T> AsyncDeserializer { get; }
        private CancellationTokenSource CancellationTokenSource { get; }

        public SyncDeserializerOverAsync(IAsyncDeserializer<T> asyncDeserializer)
        {
            AsyncDeserializer = asyncDeserializer;
            CancellationTokenSource = new CancellationTokenSource();
        }

        public T Deserialize(string destinationName, ReadOnlySpan<byte> payload,
            IDictionary<string, object> headers = null)
        {
            // A span cannot be held across an await, so its bytes are copied into an array-backed
            // ReadOnlyMemory the async call can keep.
            var memory = new ReadOnlyMemory<byte>(payload.ToArray());
            return AsyncDeserializer
                .DeserializeAsync(destinationName, memory, headers, CancellationTokenSource.Token)
                .ConfigureAwait(false)
                .GetAwaiter().GetResult();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the token source is cancelled and disposed
            // only once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                CancellationTokenSource.Cancel();
                if (AsyncDeserializer is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                CancellationTokenSource.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        public void Configure(IDictionary<string, object> properties)
        {
            AsyncDeserializer.Configure(properties);
        }
    }
} 

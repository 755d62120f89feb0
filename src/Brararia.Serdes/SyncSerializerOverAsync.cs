/*
 * Adapts an async serializer to the blocking ISerializer contract by starting SerializeAsync with
 * a token from its own CancellationTokenSource and waiting on the task. Configure passes straight
 * through, and Dispose cancels the token before disposing the wrapped serializer when it
 * implements IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brararia.Serdes
{
    internal class SyncSerializerOverAsync<T> : ISerializer<T>, IDisposable
    {
        private bool _disposed;

        private IAsyncSerializer<T> AsyncSerializer { get; }
        private CancellationTokenSource CancellationTokenSource { get; }

        public SyncSerializerOverAsync(IAsyncSerializer<T> asyncSerializer)
        {
            AsyncSerializer = asyncSerializer;
            CancellationTokenSource = new CancellationTokenSource();
        }


        public byte[] Serialize(string destinationName, T obj,
            IDictionary<string, object> headers = null)
        {
            // GetResult blocks the calling thread and rethrows the task's exception directly
            // rather than as an AggregateException.
            return AsyncSerializer
                .SerializeAsync(destinationName, obj, headers, CancellationTokenSource.Token)
                .ConfigureAwait(false)
                .GetAwaiter().GetResult();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Cancelling before disposing signals any in-flight call; the source itself is
                // disposed last, after the wrapped serializer.
                CancellationTokenSource.Cancel();
                if (AsyncSerializer is IDisposable disposable)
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
            AsyncSerializer.Configure(properties);
        }
    }
} 

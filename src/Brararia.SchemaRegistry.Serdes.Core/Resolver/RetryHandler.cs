/*
 * Runs an async operation up to a fixed number of attempts and waits a fixed backoff between
 * failed attempts. If every attempt fails, it rethrows the last failure with its original stack.
 * Cancellation and argument exceptions stop retrying at once.
 */
using Brararia.SchemaRegistry.Serdes.Core.Logging;
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    internal class RetryHandler
    {
        private static readonly ILogger _logger = LoggerFactory.GetLogger(typeof(RetryHandler));
        private readonly long _maxAttempts;
        private readonly TimeSpan _backoffTimeout;

        internal RetryHandler(long maxAttempts, TimeSpan backoffTimeout)
        {
            if (maxAttempts < 1)
                throw new ArgumentOutOfRangeException(nameof(maxAttempts), "Max attempts must be at least 1");
            if (backoffTimeout < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(backoffTimeout), "Backoff timeout must not be negative");
            _maxAttempts = maxAttempts;
            _backoffTimeout = backoffTimeout;
        }

        /// <summary>
        /// Defers the retries until the returned delegate is invoked, which lets the cache run them
        /// only on a miss.
        /// </summary>
        internal Func<CancellationToken, Task<V>> WrapWithRetry<V>(Func<CancellationToken, Task<V>> func)
        {
            return token => CallWithRetryAsync(func, token);
        }

        /// <summary>
        /// For example, with 3 attempts and a 500 ms backoff, a call that always fails runs three
        /// times with two waits of about one second in total. A cancelled token during the wait
        /// throws from Task.Delay and ends the loop.
        /// </summary>
        internal async Task<V> CallWithRetryAsync<V>(Func<CancellationToken, Task<V>> func, CancellationToken token)
        {
            Exception? lastException = null;
            long attempt = 0;
            while (attempt < _maxAttempts)
            {
                try
                {
                    return await func(token);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (ArgumentException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    lastException = e;
                }

                if (_logger.IsEnabled(LogLevel.Warn))
                    _logger.Warn(
                        $"Retry attempt {attempt + 1} of {_maxAttempts} failed: {lastException!.Message}");

                // No wait follows the final attempt.
                if (attempt < _maxAttempts - 1)
                    await SleepAsync(token);

                attempt++;
            }

            if (lastException != null)
            {
                // ExceptionDispatchInfo keeps the failing call's original stack trace instead of
                // starting a new one here.
                ExceptionDispatchInfo.Capture(lastException).Throw();
            }

            throw new InvalidOperationException("Retry lastException was null");
        }

        protected virtual Task SleepAsync(CancellationToken token)
        {
            return Task.Delay(_backoffTimeout, token);
        }
    }
}

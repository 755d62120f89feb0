/*
 * Caches schema lookup results under four kinds of key: content id, global id, artifact
 * coordinates and the raw schema text. A lookup takes the first key the reference carries and goes
 * to that key's CacheEntry, which calls the supplied loader only when it holds no unexpired value.
 * After a fresh load, the same CacheValue is written into the other three indexes, so a later
 * lookup by any of those keys hits without calling the loader again. Each CacheEntry locks its own
 * loads, so concurrent callers for one key share a single loader call.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brararia.Serdes;
using Brararia.SchemaRegistry.Serdes.Core.Logging;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy;
using Microsoft.Kiota.Abstractions.Serialization;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    /// <summary>
    /// Each dictionary maps a key to a CacheEntry that lives for the life of the cache. Expired
    /// values stay in place and are replaced by the next load or reindex, so an expired value is
    /// still there to return when a reload fails.
    /// </summary>
    internal class ArtifactCache<S> : IArtifactCache<S>
    {
        private static readonly ILogger _logger = LoggerFactory.GetLogger(typeof(ArtifactCache<S>));

        /// <summary>
        /// Debug message templates. Every lookup method logs one of hit, expired, loading or miss
        /// before it loads.
        /// </summary>
        private static readonly LogTemplate CacheHitTemplate = new LogTemplate("Cache hit for {cacheType}={key}, expires at {expiresAt}");
        private static readonly LogTemplate CacheMissTemplate = new LogTemplate("Cache miss for {cacheType}={key}, loading from registry");
        private static readonly LogTemplate CacheExpiredTemplate = new LogTemplate("Cache entry expired for {cacheType}={key}, expired at {expiresAt}");
        private static readonly LogTemplate CacheLoadingTemplate = new LogTemplate("Cache load in progress for {cacheType}={key}, awaiting concurrent load");
        private static readonly LogTemplate ReindexingTemplate = new LogTemplate("Reindexing cache entry: {fromType}={fromKey} -> {toType}={toKey}");

        /// <summary>
        /// Cache-type labels that appear only in the debug messages.
        /// </summary>
        private const string ContentCacheType = "content";
        private const string ContentIdCacheType = "contentId";
        private const string GlobalIdCacheType = "globalId";
        private const string CoordinateCacheType = "coordinate";

        /// <summary>
        /// Lifetime of a freshly loaded value, added to the load time to get its ExpiresAt.
        /// </summary>
        private readonly TimeSpan _ttl;
        private readonly ConcurrentDictionary<long, CacheEntry<S>> _contentIdCache = new ConcurrentDictionary<long, CacheEntry<S>>();
        private readonly ConcurrentDictionary<long, CacheEntry<S>> _globalIdCache = new ConcurrentDictionary<long, CacheEntry<S>>();
        private readonly ConcurrentDictionary<ArtifactCoordinates, CacheEntry<S>> _artifactCoordCache = new ConcurrentDictionary<ArtifactCoordinates, CacheEntry<S>>();
        private readonly ConcurrentDictionary<string, CacheEntry<S>> _contentCache = new ConcurrentDictionary<string, CacheEntry<S>>();

        /// <summary>
        /// When true, a failed reload returns the expired value it was replacing instead of
        /// throwing. This applies only when such a value exists.
        /// </summary>
        private readonly bool _useCachedOnError;

        internal ArtifactCache(TimeSpan ttl, bool useCachedOnError)
        {
            _ttl = ttl;
            _useCachedOnError = useCachedOnError;
        }

        /// <summary>
        /// Picks one index by precedence: content id, then global id, then coordinates. Example: a
        /// reference with both ContentId 7 and GlobalId 42 is looked up only under content id 7,
        /// and global id 42 is filled in later by reindexing.
        /// </summary>
        public Task<ISchemaLookupResult<S>> GetArtifactAsync(IArtifactReference reference, Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, CancellationToken cancellationToken = default)
        {
            if (reference == null) throw new ArgumentNullException(nameof(reference));
            if (loader == null) throw new ArgumentNullException(nameof(loader));

            if (reference.ContentId.HasValue)
            {
                return GetByContentId(reference.ContentId.Value, loader, cancellationToken);
            }

            if (reference.GlobalId.HasValue)
            {
                return GetByGlobalId(reference.GlobalId.Value, loader, cancellationToken);
            }

            // Coordinates are used only when ArtifactId is set. GroupId and Version may still be
            // null here.
            if (reference.ArtifactId != null)
            {
                ArtifactCoordinates coordinates = new ArtifactCoordinates(reference);
                return GetByCoordinate(coordinates, loader, cancellationToken);
            }

            // Reached when the reference carries none of the three keys.
            throw new SerializationException($"Cannot lookup {reference} from cache");
        }

        /// <summary>
        /// Keyed by the full content string. Two texts that differ only in whitespace get separate
        /// entries.
        /// </summary>
        public Task<ISchemaLookupResult<S>> GetArtifactByContent(string content, Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, CancellationToken cancellationToken = default)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            if (loader == null) throw new ArgumentNullException(nameof(loader));

            // A 50-character prefix is used only in log messages. The dictionary key is always the
            // whole content.
            string contentKey = content.Substring(0, Math.Min(50, content.Length));
            
            // This read happens without the entry lock, so the logged state can change before
            // GetOrLoadAsync runs. It only affects what gets logged.
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                if (_contentCache.TryGetValue(content, out CacheEntry<S> entry))
                {
                    CacheValue<S> cachedValue = entry.CurrentValue;
                    if (cachedValue?.IsValid == true)
                        _logger.Debug(CacheHitTemplate, ContentCacheType, contentKey, cachedValue.ExpiresAt);
                    else if (cachedValue != null)
                        _logger.Debug(CacheExpiredTemplate, ContentCacheType, contentKey, cachedValue.ExpiresAt);
                    else
                        _logger.Debug(CacheLoadingTemplate, ContentCacheType, contentKey);
                }
                else
                    _logger.Debug(CacheMissTemplate, ContentCacheType, contentKey);
            }

            // GetOrAdd may build an extra CacheEntry under contention, but only one is stored and
            // returned to every caller.
            CacheEntry<S> entryContent = _contentCache.GetOrAdd(content, _ => new CacheEntry<S>());

            return entryContent.GetOrLoadAsync(
                loader,
                _ttl,
                _useCachedOnError,
                cancellationToken,
                async reIndex =>
                {
                    // The reindex callback runs only after a fresh load. The fast path and the
                    // stale-on-error path skip it.
                    IArtifactReference resultArtifact = reIndex.Value?.Artifact;
                    if (resultArtifact == null) return;                    
                    
                    // The content index is not written here because this entry already holds it
                    // under the original text.
                    await ReIndexCoordinate(new ArtifactCoordinates(resultArtifact), reIndex, ContentCacheType, contentKey, cancellationToken);
                    await ReIndexContentId(resultArtifact.ContentId, reIndex, ContentCacheType, contentKey, cancellationToken);
                    await ReIndexGlobalId(resultArtifact.GlobalId, reIndex, ContentCacheType, contentKey, cancellationToken);
                }
            );
        }

        // Cache loaders

        private Task<ISchemaLookupResult<S>> GetByContentId(long key, Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, CancellationToken cancellationToken)
        {
            // In the debug log, an entry that exists with no value yet is reported as a load in
            // progress.
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                if (_contentIdCache.TryGetValue(key, out CacheEntry<S> entry))
                {
                    CacheValue<S> cachedValue = entry.CurrentValue;
                    if (cachedValue?.IsValid == true)
                        _logger.Debug(CacheHitTemplate, ContentIdCacheType, key, cachedValue.ExpiresAt);
                    else if (cachedValue != null)
                        _logger.Debug(CacheExpiredTemplate, ContentIdCacheType, key, cachedValue.ExpiresAt);
                    else
                        _logger.Debug(CacheLoadingTemplate, ContentIdCacheType, key);
                }
                else
                    _logger.Debug(CacheMissTemplate, ContentIdCacheType, key);
            }
            
            // The reindex below leaves out the content-id index, because this entry is that index
            // for this key.
            return _contentIdCache.GetOrAdd(key, _ => new CacheEntry<S>())
                .GetOrLoadAsync(
                    loader, 
                    _ttl, 
                    _useCachedOnError, 
                    cancellationToken, 
                    async reIndex =>
                    {
                        IArtifactReference resultArtifact = reIndex.Value?.Artifact;
                        if (resultArtifact == null) return;
                        
                        await ReIndexCoordinate(new ArtifactCoordinates(resultArtifact), reIndex, ContentIdCacheType, key, cancellationToken);
                        await ReIndexGlobalId(resultArtifact.GlobalId, reIndex, ContentIdCacheType, key, cancellationToken);
                        await ReIndexContent(reIndex, ContentIdCacheType, key, cancellationToken);
                    }
                );
        }

        /// <summary>
        /// Same flow as the content-id path, keyed by global id. Its reindex writes to every index
        /// except the global-id one.
        /// </summary>
        private Task<ISchemaLookupResult<S>> GetByGlobalId(long key, Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, CancellationToken cancellationToken)
        {
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                if (_globalIdCache.TryGetValue(key, out CacheEntry<S> entry))
                {
                    CacheValue<S> cachedValue = entry.CurrentValue;
                    if (cachedValue?.IsValid == true)
                        _logger.Debug(CacheHitTemplate, GlobalIdCacheType, key, cachedValue.ExpiresAt);
                    else if (cachedValue != null)
                        _logger.Debug(CacheExpiredTemplate, GlobalIdCacheType, key, cachedValue.ExpiresAt);
                    else
                        _logger.Debug(CacheLoadingTemplate, GlobalIdCacheType, key);
                }
                else
                    _logger.Debug(CacheMissTemplate, GlobalIdCacheType, key);
            }

            return _globalIdCache.GetOrAdd(key, _ => new CacheEntry<S>())
                .GetOrLoadAsync(
                    loader, 
                    _ttl, 
                    _useCachedOnError, 
                    cancellationToken,
                    async reIndex =>
                    {
                        IArtifactReference resultArtifact = reIndex.Value?.Artifact;
                        if (resultArtifact == null) return;
                        
                        await ReIndexContentId(resultArtifact.ContentId, reIndex, GlobalIdCacheType, key, cancellationToken);
                        await ReIndexCoordinate(new ArtifactCoordinates(resultArtifact), reIndex, GlobalIdCacheType, key, cancellationToken);
                        await ReIndexContent(reIndex, GlobalIdCacheType, key, cancellationToken);
                    }
                );
        }

        /// <summary>
        /// The coordinates' ToString form is computed once and used as the log key for the lookup
        /// and for every reindex message.
        /// </summary>
        private Task<ISchemaLookupResult<S>> GetByCoordinate(ArtifactCoordinates key, Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, CancellationToken cancellationToken)
        {
            string coordKey = key.ToString();
            
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                if (_artifactCoordCache.TryGetValue(key, out CacheEntry<S> entry))
                {
                    CacheValue<S> cachedValue = entry.CurrentValue;
                    if (cachedValue?.IsValid == true)
                        _logger.Debug(CacheHitTemplate, CoordinateCacheType, coordKey, cachedValue.ExpiresAt);
                    else if (cachedValue != null)
                        _logger.Debug(CacheExpiredTemplate, CoordinateCacheType, coordKey, cachedValue.ExpiresAt);
                    else
                        _logger.Debug(CacheLoadingTemplate, CoordinateCacheType, coordKey);
                }
                else
                    _logger.Debug(CacheMissTemplate, CoordinateCacheType, coordKey);
            }

            return _artifactCoordCache.GetOrAdd(key, _ => new CacheEntry<S>())
                .GetOrLoadAsync(
                    loader, 
                    _ttl, 
                    _useCachedOnError, 
                    cancellationToken,
                    async reIndex =>
                    {
                        IArtifactReference resultArtifact = reIndex.Value?.Artifact;
                        if (resultArtifact == null) return;
                        
                        await ReIndexContentId(resultArtifact.ContentId, reIndex, CoordinateCacheType, coordKey, cancellationToken);
                        await ReIndexGlobalId(resultArtifact.GlobalId, reIndex, CoordinateCacheType, coordKey, cancellationToken);

                        // The coordinates are rebuilt from the loaded artifact, which may be more
                        // complete than the lookup key.
                        ArtifactCoordinates resultCoordinates = new ArtifactCoordinates(resultArtifact);

                        // The result is written under its own coordinates only when they differ
                        // from the lookup key. Without this check, the entry that was just loaded
                        // would be overwritten with the same value.
                        if (!key.Equals(resultCoordinates))
                            await ReIndexCoordinate(resultCoordinates, reIndex, CoordinateCacheType, coordKey, cancellationToken);

                        await ReIndexContent(reIndex, CoordinateCacheType, coordKey, cancellationToken);
                    }
                );
        }

        // ReIndex helpers

        private async Task ReIndexContentId(long? contentId, CacheValue<S> cacheValue, string fromType, object fromKey, CancellationToken cancellationToken)
        {
            // A null id means the loaded artifact did not report one, so there is nothing to index
            // under.
            if (contentId == null) return;

            if (_logger.IsEnabled(LogLevel.Debug))
                _logger.Debug(ReindexingTemplate, fromType, fromKey, ContentIdCacheType, contentId.Value);

            // The same CacheValue instance is shared, so both keys expire at the same moment.
            await _contentIdCache.GetOrAdd(contentId.Value, _ => new CacheEntry<S>()).SetValue(cacheValue, cancellationToken);
        }

        private async Task ReIndexGlobalId(long? globalId, CacheValue<S> cacheValue, string fromType, object fromKey, CancellationToken cancellationToken)
        {
            if (globalId == null) return;

            if (_logger.IsEnabled(LogLevel.Debug))
                _logger.Debug(ReindexingTemplate, fromType, fromKey, GlobalIdCacheType, globalId.Value);

            await _globalIdCache.GetOrAdd(globalId.Value, _ => new CacheEntry<S>()).SetValue(cacheValue, cancellationToken);
        }

        /// <summary>
        /// The coordinate index only receives reindexed values whose group, artifact id and version
        /// are all set.
        /// </summary>
        private async Task ReIndexCoordinate(ArtifactCoordinates coordinate, CacheValue<S> cacheValue, string fromType, object fromKey, CancellationToken cancellationToken)
        {
            // Example: a result with GroupId null is not indexed by coordinates, even if its
            // ArtifactId and Version are set.
            if ((coordinate?.ArtifactId == null) || (coordinate.GroupId == null) || (coordinate.Version == null)) return;

            if (_logger.IsEnabled(LogLevel.Debug))
                _logger.Debug(ReindexingTemplate, fromType, fromKey, CoordinateCacheType, coordinate.ToString());

            await _artifactCoordCache.GetOrAdd(coordinate, _ => new CacheEntry<S>()).SetValue(cacheValue, cancellationToken);
        }

        /// <summary>
        /// Lets a later GetArtifactByContent call with the same schema text hit the value loaded by
        /// id or coordinates.
        /// </summary>
        private async Task ReIndexContent(CacheValue<S> cacheValue, string fromType, object fromKey, CancellationToken cancellationToken)
        {
            // Any missing link in the chain skips content indexing instead of throwing.
            byte[] rawSchema = cacheValue?.Value?.ParsedSchema?.RawSchema;
            if (rawSchema == null) return;
            
            // Decodes the raw bytes as UTF-8. Text that encodes differently produces a different
            // key.
            string content = Encoding.UTF8.GetString(rawSchema);
            
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                string contentKey = content.Substring(0, Math.Min(50, content.Length));
                _logger.Debug(ReindexingTemplate, fromType, fromKey, ContentCacheType, contentKey);
            }
            
            await _contentCache.GetOrAdd(content, _ => new CacheEntry<S>()).SetValue(cacheValue, cancellationToken);
        }
    }

    /// <summary>
    /// Holds one cached value for a single key and serializes loads and overwrites of it.
    /// </summary>
    internal sealed class CacheEntry<S>
    {
        /// <summary>
        /// The semaphore allows one holder at a time. It is awaited instead of blocking a thread,
        /// because the loader is asynchronous.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Volatile so the fast path, which reads without the lock, sees a value published by
        /// another thread.
        /// </summary>
        private volatile CacheValue<S> _value;

        /// <summary>
        /// A read without the lock, used for logging. It is null until the first successful load or
        /// reindex.
        /// </summary>
        internal CacheValue<S> CurrentValue => _value;

        /// <summary>
        /// A double-checked load: an unlocked read, then the lock, then a re-read, and the loader
        /// is called only if the value is still missing or expired. Callers that were waiting on
        /// the lock find the new value on the re-check.
        /// </summary>
        internal async Task<ISchemaLookupResult<S>> GetOrLoadAsync(
            Func<CancellationToken, Task<ISchemaLookupResult<S>>> loader, 
            TimeSpan ttl,
            bool useCachedOnError, 
            CancellationToken cancellationToken,
            Func<CacheValue<S>, Task> reindex)
        {
            // Fast path
            CacheValue<S> currentValue = _value;
            // An unexpired value returns without taking the lock.
            if (currentValue?.IsValid == true) return currentValue.Value;

            // The wait sits outside the try, so a wait cancelled before acquiring the lock never
            // releases a semaphore it did not take.
            await _lock.WaitAsync(cancellationToken);
            CacheValue<S> cacheValue;
            try
            {
                // Double-check
                currentValue = _value;
                // Another caller may have finished loading while this one waited. Its value is
                // used instead of loading again.
                if (currentValue?.IsValid == true) return currentValue.Value;

                // Reload
                try
                {
                    ISchemaLookupResult<S> result = await loader(cancellationToken);
                    // A null result is turned into an exception, so it follows the same
                    // stale-fallback rule as a loader failure.
                    if (result == null) throw new InvalidOperationException("Loader function returned null.");

                    // Example: with a TTL of 5 minutes and a load at 12:00 UTC, the value expires
                    // at 12:05. At exactly 12:05, IsValid is already false.
                    cacheValue = new CacheValue<S>(result, DateTimeOffset.UtcNow.Add(ttl));

                    _value = cacheValue;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is always rethrown and never answered with a stale value.
                    throw;
                }
                catch (Exception ex)
                {
                    // currentValue is the expired value seen on the re-check. If the entry has
                    // never held a value, there is nothing to fall back on.
                    if (useCachedOnError && currentValue != null)
                    {
                        if (_logger.IsEnabled(LogLevel.Info)) 
                            _logger.Info($"Schema lookup failed, returning stale cached value. Error: {ex.Message}{Environment.NewLine}{ex}");

                        // The expired value is not refreshed, so the next call tries the loader
                        // again.
                        return currentValue.Value;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            finally
            {
                // The lock is released before reindexing, because reindex takes the locks of other
                // entries through SetValue.
                _lock.Release();
            }

            // This line is reached only after a successful load, so cacheValue is always assigned
            // here.
            await reindex(cacheValue);
            
            return cacheValue.Value;
        }

        /// <summary>
        /// Used by reindexing. It waits for any load in progress on this entry to finish, then
        /// overwrites its value, so the last writer wins.
        /// </summary>
        internal async Task SetValue(CacheValue<S> cacheValue, CancellationToken token)
        {
            await _lock.WaitAsync(token);
            try
            {
                _value = cacheValue;
            }
            finally
            {
                _lock.Release();
            }
        }

        #region Logging

        /// <summary>
        /// Used only for the stale-value message in GetOrLoadAsync.
        /// </summary>
        private static readonly ILogger _logger = LoggerFactory.GetLogger(typeof(CacheEntry<S>));

        #endregion
    }

    /// <summary>
    /// An immutable pair of a lookup result and the moment it expires. Several entries can share
    /// one instance.
    /// </summary>
    internal class CacheValue<S>
    {
        internal ISchemaLookupResult<S> Value { get; }
        internal DateTimeOffset ExpiresAt { get; }
        /// <summary>
        /// The comparison is strict, so a value is invalid from ExpiresAt onward. It is checked
        /// again on every read, so a value can expire between two reads.
        /// </summary>
        internal bool IsValid => GetCurrentTime() < ExpiresAt;

        internal CacheValue(ISchemaLookupResult<S> value, DateTimeOffset expiresAt)
        {
            Value = value;
            ExpiresAt = expiresAt;
        }

        /// <summary>
        /// Derived types in this assembly can override this to supply their own clock.
        /// </summary>
        private protected virtual DateTimeOffset GetCurrentTime() => DateTimeOffset.UtcNow;
    }
}

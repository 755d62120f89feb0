/*
 * These tests check how the string serializer and deserializer handle encoding settings and null
 * or empty input, and how the sync-over-async wrappers behave. AsyncString runs the real string
 * classes behind async methods. It records the cancellation token it receives, can be set to fail,
 * and notes when it is disposed, so a test can see what a wrapper passed through, cancelled,
 * rethrew or disposed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brararia.Serdes;
using Xunit;

namespace Sdkperf.Tests.Serdes
{
    /// <summary>
    /// The string serializer and deserializer, and the sync-over-async wrappers around async serdes.
    /// </summary>
    public class StringSerdesTests
    {
        [Fact]
        public void DefaultEncodingIsUtf8AndNullOrEmptyAreKept()
        {
            var serializer = new StringSerializer();
            var deserializer = new StringDeserializer();
            serializer.Configure(new Dictionary<string, object>());
            // A null encoding value still leaves the default of UTF-8.
            deserializer.Configure(new Dictionary<string, object> { { StringDeserializer.BrarariaDeserializerStringEncoding, null } });

            byte[] bytes = serializer.Serialize("t", "héllo");
            // "héllo" has five characters, and é takes two bytes in UTF-8, so the result is 6
            // bytes.
            Assert.Equal(6, bytes.Length);
            Assert.Equal("héllo", deserializer.Deserialize("t", bytes));
            // The two sides treat null differently: a null string serializes to null, while null
            // bytes deserialize to an empty string.
            Assert.Null(serializer.Serialize("t", null));
            Assert.Equal(string.Empty, deserializer.Deserialize("t", null));
        }

        [Fact]
        public void ConfiguredEncodingByNameOrInstance()
        {
            var serializer = new StringSerializer();
            var deserializer = new StringDeserializer();
            serializer.Configure(new Dictionary<string, object> { { StringSerializer.BrarariaSerializerStringEncoding, "utf-16" } });
            // The name "utf-16" and Encoding.Unicode both give little-endian UTF-16, so the two
            // sides agree.
            deserializer.Configure(new Dictionary<string, object> { { StringDeserializer.BrarariaDeserializerStringEncoding, Encoding.Unicode } });

            byte[] bytes = serializer.Serialize("t", "ab");
            // Each character's low byte comes first ('a' = 97, 'b' = 98), followed by a zero high
            // byte, with no byte order mark.
            Assert.Equal(new byte[] { 97, 0, 98, 0 }, bytes);
            Assert.Equal("ab", deserializer.Deserialize("t", bytes));
        }

        [Fact]
        public void BadEncodingAndMissingPropertiesThrow()
        {
            var serializer = new StringSerializer();
            // Both an unknown encoding name and a value that is neither a name nor an Encoding are
            // rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => serializer.Configure(
                new Dictionary<string, object> { { StringSerializer.BrarariaSerializerStringEncoding, "no-such-charset" } }));
            Assert.Throws<ArgumentException>(() => serializer.Configure(
                new Dictionary<string, object> { { StringSerializer.BrarariaSerializerStringEncoding, 42 } }));
            Assert.Throws<ArgumentNullException>(() => new StringDeserializer().Configure(null));
        }

        /// <summary>Async serdes over the string classes, so the wrappers run real conversions.</summary>
        private sealed class AsyncString : IAsyncSerializer<string>, IAsyncDeserializer<string>, IDisposable
        {
            public readonly StringSerializer Ser = new StringSerializer();
            public readonly StringDeserializer Deser = new StringDeserializer();
            public bool Fail;
            public bool Disposed;
            /// <summary>
            /// Keeps the token the wrapper passed to the last SerializeAsync call, so a test can
            /// check it after disposing the wrapper.
            /// </summary>
            public CancellationToken Token;

            /// <summary>
            /// Both wrappers forward Configure here, and both inner objects take the same
            /// properties, so the last call sets the encoding for both.
            /// </summary>
            public void Configure(IDictionary<string, object> properties)
            {
                Ser.Configure(properties);
                Deser.Configure(properties);
            }

            public async Task<byte[]> SerializeAsync(string destinationName, string obj,
                IDictionary<string, object> headers = null, CancellationToken token = default)
            {
                Token = token;
                // Yielding makes the call finish asynchronously, so the wrapper has to wait for a
                // task that is not yet complete.
                await Task.Yield();
                if (Fail)
                {
                    throw new SerializationException("inner failed");
                }
                return Ser.Serialize(destinationName, obj, headers);
            }

            public async Task<string> DeserializeAsync(string destinationName, ReadOnlyMemory<byte> payload,
                IDictionary<string, object> headers = null, CancellationToken token = default)
            {
                await Task.Yield();
                if (Fail)
                {
                    throw new SerializationException("inner failed");
                }
                return Deser.Deserialize(destinationName, payload.Span, headers);
            }

            public void Dispose()
            {
                Disposed = true;
            }
        }

        [Fact]
        public void SyncOverAsyncRoundTripsConfiguresAndDisposesInner()
        {
            var inner = new AsyncString();
            // AsyncString implements both async interfaces, so the casts choose the serializer or
            // the deserializer form of AsSyncOverAsync.
            ISerializer<string> ser = ((IAsyncSerializer<string>)inner).AsSyncOverAsync();
            IDeserializer<string> deser = ((IAsyncDeserializer<string>)inner).AsSyncOverAsync();
            ser.Configure(new Dictionary<string, object> { { StringSerializer.BrarariaSerializerStringEncoding, "utf-16" } });
            deser.Configure(new Dictionary<string, object> { { StringDeserializer.BrarariaDeserializerStringEncoding, "utf-16" } });

            byte[] bytes = ser.Serialize("t", "xy");
            // "xy" in UTF-16 takes 2 bytes per character, so 4 bytes in all.
            Assert.Equal(4, bytes.Length);
            Assert.Equal("xy", deser.Deserialize("t", bytes));

            ((IDisposable)ser).Dispose();
            // Disposing the sync serializer disposes the inner object and also cancels the token
            // it passed to SerializeAsync; the second Dispose call must not throw.
            Assert.True(inner.Disposed);
            Assert.True(inner.Token.IsCancellationRequested);
            ((IDisposable)ser).Dispose();
        }

        [Fact]
        public void SyncOverAsyncRethrowsTheInnerException()
        {
            var inner = new AsyncString { Fail = true };
            // The wrapper rethrows the inner SerializationException itself, with its message
            // intact, rather than wrapping it in another exception.
            var ex = Assert.Throws<SerializationException>(() => ((IAsyncSerializer<string>)inner).AsSyncOverAsync().Serialize("t", "x"));
            Assert.Equal("inner failed", ex.Message);
            // The deserializer wrapper rethrows the inner exception's type in the same way.
            Assert.Throws<SerializationException>(() => ((IAsyncDeserializer<string>)inner).AsSyncOverAsync().Deserialize("t", new byte[] { 1 }));
        }
    }
}

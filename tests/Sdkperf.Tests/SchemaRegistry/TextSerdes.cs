using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core;
using Brararia.SchemaRegistry.Serdes.Core.Resolver;
using Brararia.SchemaRegistry.Serdes.Core.Resolver.Data;

namespace Sdkperf.Tests.SchemaRegistry
{
    /// <summary>
    /// Test-only parser: a record's value is its own schema text, so the resolver runs without a
    /// real schema format.
    /// </summary>
    internal sealed class TextParser : ISchemaParser<string>, ISchemaDataReader<string, string>
    {
        public string ArtifactType => "JSON";

        public IParsedSchema<string> Parse(byte[] rawSchema, IDictionary<string, byte[]> references = null) =>
            new ParsedSchema<string>(rawSchema, Encoding.UTF8.GetString(rawSchema));

        public IParsedSchema<string> GetSchemaFromData(IRecord<string> record) => Parse(Encoding.UTF8.GetBytes(record.Value));
    }

    /// <summary>
    /// Writes the value as text and keeps the last lookup for the tests to inspect.
    /// </summary>
    internal sealed class TextSerializer : AbstractSerializer<string, string>
    {
        public ISchemaLookupResult<string> LastLookup { get; private set; }

        public override void Configure(IDictionary<string, object> properties)
        {
            base.Configure(properties);
            SetSchemaParser(new TextParser());
        }

        protected override ValueTask SerializePayload(IRecord<string> record, ISchemaLookupResult<string> schemaLookup, Stream outputStream, CancellationToken token)
        {
            LastLookup = schemaLookup;
            outputStream.Write(Encoding.UTF8.GetBytes(record.Value));
            return default;
        }
    }

    /// <summary>
    /// Returns the text of the schema resolved from the headers.
    /// </summary>
    internal sealed class TextDeserializer : AbstractDeserializer<string, string>
    {
        public override void Configure(IDictionary<string, object> properties)
        {
            base.Configure(properties);
            SetSchemaParser(new TextParser());
        }

        protected override ValueTask<string> DeserializePayload(ISchemaLookupResult<string> schemaLookup, ReadOnlyMemory<byte> payload, IMetadata metadata, CancellationToken token) =>
            new ValueTask<string>(schemaLookup.ParsedSchema.Schema);
    }
}

/*
 * Produces Avro generic records filled with fresh random values, built from a record schema read
 * from a file. CreateObject(string) must run first: it parses and keeps the schema, and each later
 * GetObject call builds a new record whose fields get values from GenerateValue. Clone reads the
 * schema file again, so the copy gets its own parsed schema and its own Random.
 */
using System;
using System.IO;
using Avro;
using Avro.Generic;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes.Avro
{
    public class DynamicAvroHelper : ISchemaHelper, ICloneable
    {
        /// <summary>
        /// One Random per instance, shared by every GetObject call; System.Random is not
        /// thread-safe, so one instance should not be driven from several threads at once.
        /// </summary>
        private readonly Random m_random = new Random();
        private string m_schemaPath;
        private RecordSchema m_schema;
        public void CreateObject()
        {
            // Nothing to do; this schema type requires a path to a schema
        }
        /// <summary>
        /// Read and parse errors from File.ReadAllText and Schema.Parse propagate; a schema that
        /// parses but is not a record is turned away with an ArgumentException.
        /// </summary>
        public void CreateObject(string schemaPath)
        {
            m_schemaPath = schemaPath;
            m_schema = Schema.Parse(File.ReadAllText(schemaPath)) as RecordSchema;
            if (m_schema == null)
            {
                throw new ArgumentException($"Avro schema '{schemaPath}' must be a record schema");
            }
        }
        /// <summary>
        /// A new record is built on each call, so two calls give records with different random
        /// values.
        /// </summary>
        public object GetObject()
        {
            var record = new GenericRecord(m_schema);
            foreach (var field in m_schema.Fields)
            {
                record.Add(field.Name, GenerateValue(field.Schema));
            }
            return record;
        }
        private object GenerateValue(Schema schema)
        {
            switch (schema.Tag)
            {
                case Schema.Type.Int:
                    return m_random.Next();
                case Schema.Type.Long:
                    // Joins two non-negative 31-bit draws: the first fills the high 32 bits and
                    // the second, cast to uint, the low 32, so bit 63 is always 0 and the result
                    // is non-negative; draws 1 and 2 give 4294967298.
                    return (long)m_random.Next() << 32 | (uint)m_random.Next();
                case Schema.Type.Float:
                    return (float)(m_random.NextDouble() * 1000);
                case Schema.Type.Double:
                    return m_random.NextDouble() * 1000;
                case Schema.Type.Boolean:
                    return m_random.Next(2) == 0;
                case Schema.Type.String:
                    return "str-" + m_random.Next().ToString();
                case Schema.Type.Bytes:
                    var bytes = new byte[8];
                    m_random.NextBytes(bytes);
                    return bytes;
                case Schema.Type.Union:
                    var unionSchema = (UnionSchema)schema;
                    // Picks one union branch uniformly at random and recurses, so for a union of
                    // null and string about half the records get null in that field.
                    return GenerateValue(unionSchema.Schemas[m_random.Next(unionSchema.Count)]);
                default:
                    // Records, arrays, maps, enums, fixed and null types all get null.
                    return null;
            }
        }
        public SchemaType GetSchemaType()
        {
            return SchemaType.Avro;
        }
        /// <summary>
        /// Re-reads the file at m_schemaPath instead of sharing m_schema, so a file changed since
        /// then gives the copy the new content, and an unreadable file throws here.
        /// </summary>
        public object Clone()
        {
            DynamicAvroHelper clone = new DynamicAvroHelper();
            if (m_schemaPath != null)
            {
                clone.CreateObject(m_schemaPath);
            }
            else
            {
                clone.CreateObject();
            }
            return clone;
        }
    }
}

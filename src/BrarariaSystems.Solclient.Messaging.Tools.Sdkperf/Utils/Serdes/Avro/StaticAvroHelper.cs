/*
 * Builds one Avro generic record with fixed placeholder values from a record schema file and
 * returns that same record on every GetObject call. CreateObject(string) parses the schema and
 * fills each top-level field through GenerateValue; until it runs, GetObject returns null. Clone
 * repeats that work from the stored path, so the copy holds a separate record with equal values.
 */
using System;
using System.IO;
using System.Text;
using Avro;
using Avro.Generic;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes.Avro
{
    public class StaticAvroHelper : ISchemaHelper, ICloneable
    {
        private string m_schemaPath;
        /// <summary>
        /// The single record every GetObject call returns; a change one caller makes to it is seen
        /// by all later callers.
        /// </summary>
        private object m_obj;
        public void CreateObject()
        {
            // Nothing to do; this schema type requires a path to a schema
        }
        public void CreateObject(string schemaPath)
        {
            m_schemaPath = schemaPath;
            Schema schema = Schema.Parse(File.ReadAllText(schemaPath));
            // The path is stored before this check, but a rejected schema leaves any record built
            // earlier in m_obj.
            if (!(schema is RecordSchema recordSchema))
            {
                throw new ArgumentException($"Avro schema '{schemaPath}' must be a record schema");
            }
            GenericRecord record = new GenericRecord(recordSchema);
            // Populate the record with placeholder values based on field types
            foreach (var field in recordSchema.Fields)
            {
                record.Add(field.Name, GenerateValue(field.Schema));
            }
            m_obj = record;
        }
        private object GenerateValue(Schema schema)
        {
            switch (schema.Tag)
            {
                case Schema.Type.Int:
                    return 12345;
                case Schema.Type.String:
                    return "test string";
                case Schema.Type.Boolean:
                    return true;
                case Schema.Type.Float:
                    return 123.45f;
                case Schema.Type.Double:
                    return 678.91d;
                case Schema.Type.Long:
                    return 12345L;
                case Schema.Type.Bytes:
                    return Encoding.UTF8.GetBytes("test bytes");
                // For a union of null and string, Schemas[0] is the null branch, which reaches the
                // default case, so the field is stored as null.
                case Schema.Type.Union:
                    // Choose the first schema in the union (often "null" or the first defined type)
                    return GenerateValue(((UnionSchema)schema).Schemas[0]);
                default:
                    // Records, arrays, maps, enums, fixed and null types all get null.
                    return null;
            }
        }
        public object GetObject()
        {
            return m_obj;
        }
        public SchemaType GetSchemaType()
        {
            return SchemaType.Avro;
        }
        public object Clone()
        {
            StaticAvroHelper clone = new StaticAvroHelper();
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

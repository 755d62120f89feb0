/*
 * Loads a JSON Schema from a file and generates fresh sample data from it on each GetObject call,
 * keeping no result between calls. CreateObject(path) must run first, since the schema field stays
 * null until then.
 */
using System;
using Json.Schema;
using Json.Schema.DataGeneration;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes
{
    namespace JsonSchema
    {
        public class DynamicJsonSchemaHelper : ISchemaHelper, ICloneable
        {
            private string m_schemaPath;
            private global::Json.Schema.JsonSchema m_jsonSchema;

            public void CreateObject()
            {
            }

            public void CreateObject(string schemaPath)
            {
                m_schemaPath = schemaPath;
                m_jsonSchema = global::Json.Schema.JsonSchema.FromFile(m_schemaPath);
            }

            public object GetObject()
            {
                // Generation runs against the stored schema on every call, so successive objects
                // can differ.
                var genJson = m_jsonSchema.GenerateData();
                return genJson.Result;
            }

            public SchemaType GetSchemaType()
            {
                return SchemaType.JsonSchema;
            }

            public object Clone()
            {
                DynamicJsonSchemaHelper newObj = new DynamicJsonSchemaHelper();

                if (m_schemaPath != null)
                    newObj.CreateObject(m_schemaPath);
                else
                    newObj.CreateObject();

                return newObj;
            }
        }
    }
}

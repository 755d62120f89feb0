/*
 * Loads a JSON Schema from a file and generates one sample object from it up front, then returns
 * that same object from every GetObject call. GetObject returns null until CreateObject(path) has
 * run.
 */
using System;
using Json.Schema;
using Json.Schema.DataGeneration;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes
{
    namespace JsonSchema
    {
        public class StaticJsonSchemaHelper : ISchemaHelper, ICloneable
        {
            private object m_obj;
            private string m_schemaPath;

            public void CreateObject()
            {
            }

            public void CreateObject(string schemaPath)
            {
                m_schemaPath = schemaPath;
                var schema = global::Json.Schema.JsonSchema.FromFile(m_schemaPath);
                var genJson = schema.GenerateData();
                // Only the generated result is kept; the schema goes out of scope here.
                m_obj = genJson.Result;
            }

            public object GetObject()
            {
                return m_obj;
            }

            public SchemaType GetSchemaType()
            {
                return SchemaType.JsonSchema;
            }

            public object Clone()
            {
                StaticJsonSchemaHelper newObj = new StaticJsonSchemaHelper();

                if (m_schemaPath != null)
                    newObj.CreateObject(m_schemaPath);
                else
                    newObj.CreateObject();

                return newObj;
            }
        }
    }
}

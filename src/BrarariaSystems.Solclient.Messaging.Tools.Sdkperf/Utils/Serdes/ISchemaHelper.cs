namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.Serdes
{
    /// <summary>
    /// Schema language of a schema helper.
    /// </summary>
    public enum SchemaType
    {
        Avro,
        JsonSchema
    }

    /// <summary>
    /// Makes the objects that publishers serialize with a schema-registry serializer.
    /// </summary>
    public interface ISchemaHelper
    {
        /// <summary>
        /// Prepares a helper that has no schema file.
        /// </summary>
        void CreateObject();

        /// <summary>
        /// Loads the schema file the objects are made from.
        /// </summary>
        void CreateObject(string schemaPath);

        /// <summary>
        /// The object to publish next.
        /// </summary>
        object GetObject();

        /// <summary>
        /// The schema language of this helper.
        /// </summary>
        SchemaType GetSchemaType();
    }
}

// Some files name these types as DataTypes.X with only the parent namespace imported.
global using DataTypes = BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils.DataTypes
{
    /// <summary>
    /// What a subscription string is: a topic, or an XPath expression over the XML payload.
    /// </summary>
    public enum SubscriptionType
    {
        Topic,
        Xpe
    }

    /// <summary>
    /// Kind of guaranteed endpoint a flow is bound to.
    /// </summary>
    public enum EndpointType
    {
        Queue,
        TopicEndpoint
    }

    /// <summary>
    /// Active-flow state of a flow, as last reported by its flow events.
    /// </summary>
    public enum ActiveFlowIndicationType
    {
        UNKNOWN,
        ACTIVE,
        INACTIVE
    }

    /// <summary>
    /// How a published message carries its payload: raw bytes, text, or a structured map or
    /// stream.
    /// </summary>
    public enum MessageObjectType
    {
        Binary,
        Text,
        Map,
        Stream
    }

    /// <summary>
    /// Class of service set on published messages.
    /// </summary>
    public enum UserCos
    {
        Cos1,
        Cos2,
        Cos3
    }
}

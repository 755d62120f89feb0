// Stand-in for the messaging API's destinations and endpoints: topics, queues and topic endpoints,
// compared by kind and name.
using System;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// Where a message goes. Two destinations are equal when they are of the same kind and have the
    /// same name; ToString gives the name.
    /// </summary>
    public interface IDestination
    {
        /// <summary>
        /// The destination's name.
        /// </summary>
        string Name { get; }
    }

    /// <summary>
    /// A topic, made by <see cref="ContextFactory.CreateTopic"/>.
    /// </summary>
    public interface ITopic : IDestination
    {
    }

    /// <summary>
    /// A queue or topic endpoint: where the broker keeps guaranteed messages for consumer flows.
    /// </summary>
    public interface IEndpoint
    {
        /// <summary>
        /// The endpoint's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// True for a temporary endpoint: its name starts with "#P2P/QTMP/" (queues) or "#P2P/TTMP/"
        /// (topic endpoints).
        /// </summary>
        bool IsTemporary { get; }
    }

    /// <summary>
    /// A queue, made by <see cref="ContextFactory.CreateQueue"/> or
    /// <see cref="ISession.CreateTemporaryQueue"/>; messages may be sent to it by name.
    /// </summary>
    public interface IQueue : IDestination, IEndpoint
    {
        /// <summary>
        /// The queue's name.
        /// </summary>
        new string Name { get; }
    }

    /// <summary>
    /// A topic endpoint, made by <see cref="ContextFactory.CreateDurableTopicEndpoint"/> or
    /// <see cref="ISession.CreateTemporaryTopicEndpoint"/>: it keeps the messages of the one topic
    /// its flow binds it to.
    /// </summary>
    public interface ITopicEndpoint : IEndpoint
    {
    }

    internal abstract class NamedDestination : IDestination
    {
        protected NamedDestination(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && string.Equals(((NamedDestination)obj).Name, Name);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GetType(), Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    internal sealed class TopicImpl : NamedDestination, ITopic
    {
        internal TopicImpl(string name)
            : base(name)
        {
        }
    }

    internal sealed class QueueImpl : NamedDestination, IQueue
    {
        internal const string TemporaryNamePrefix = "#P2P/QTMP/";

        internal QueueImpl(string name)
            : base(name)
        {
        }

        public bool IsTemporary => Name.StartsWith(TemporaryNamePrefix, StringComparison.Ordinal);
    }

    internal sealed class TopicEndpointImpl : NamedDestination, ITopicEndpoint
    {
        internal const string TemporaryNamePrefix = "#P2P/TTMP/";

        internal TopicEndpointImpl(string name)
            : base(name)
        {
        }

        public bool IsTemporary => Name.StartsWith(TemporaryNamePrefix, StringComparison.Ordinal);
    }
}

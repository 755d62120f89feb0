// Stand-in for the messaging API's destinations: topics and queues, compared by kind and name.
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
    /// A queue, made by <see cref="ContextFactory.CreateQueue"/>.
    /// </summary>
    public interface IQueue : IDestination
    {
        /// <summary>
        /// True when the name starts with <see cref="ContextFactory.TemporaryQueueNamePrefix"/>.
        /// </summary>
        bool IsTemporary { get; }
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
        internal QueueImpl(string name)
            : base(name)
        {
        }

        public bool IsTemporary => Name.StartsWith(ContextFactory.TemporaryQueueNamePrefix, StringComparison.Ordinal);
    }
}

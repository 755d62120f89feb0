using System;
using System.Collections.Generic;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// A mutable list of BrarariaPubSub+ topic to artifact mappings that support wildcards (* and >).
    /// </summary>
    public class BrarariaTopicProfile : IBrarariaTopicProfile
    {
        /// <summary>
        /// Order matters: the strategy picks the first matching mapping, so more specific
        /// expressions must be added before broader ones.
        /// </summary>
        private readonly List<IBrarariaTopicArtifactMapping> _mappings = new List<IBrarariaTopicArtifactMapping>();

        private BrarariaTopicProfile()
        {
        }

        /// <summary>
        /// Creates a new mutable instance.
        /// </summary>
        public static BrarariaTopicProfile Create()
        {
            return new BrarariaTopicProfile();
        }

        /// <summary>
        /// Adds a mapping.
        /// </summary>
        public void Add(IBrarariaTopicArtifactMapping mapping)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping), "Mapping cannot be null");
            }

            // Duplicates are not rejected. Adding the same mapping twice leaves two entries.
            _mappings.Add(mapping);
        }

        /// <summary>
        /// Removes a mapping.
        /// </summary>
        public IBrarariaTopicArtifactMapping Remove(int index)
        {
            // An out-of-range index throws ArgumentException, not ArgumentOutOfRangeException.
            if (index < 0 || index >= _mappings.Count)
            {
                throw new ArgumentException("Invalid index", nameof(index));
            }

            var toRemove = _mappings[index];
            _mappings.RemoveAt(index);
            return toRemove;
        }

        /// <summary>
        /// Removes a mapping.
        /// </summary>
        public IBrarariaTopicArtifactMapping? Remove(string topicExpression)
        {
            // Only the first mapping whose expression is equal is removed. Null is returned when
            // there is none.
            for (var i = 0; i < _mappings.Count; i++)
            {
                if (_mappings[i].TopicExpression!.Equals(topicExpression))
                {
                    var toRemove = _mappings[i];
                    _mappings.RemoveAt(i);
                    return toRemove;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes a mapping.
        /// </summary>
        public IBrarariaTopicArtifactMapping? Remove(IBrarariaTopicArtifactMapping mapping)
        {
            // IndexOf uses the mapping's Equals, so a different instance with the same expression
            // and reference removes the stored one.
            var index = _mappings.IndexOf(mapping);
            if (index != -1)
            {
                var toRemove = _mappings[index];
                _mappings.RemoveAt(index);
                return toRemove;
            }

            return null;
        }

        /// <summary>
        /// Clears all mappings.
        /// </summary>
        public void Clear()
        {
            _mappings.Clear();
        }

        /// <summary>
        /// Gets an immutable list of the current mappings.
        /// </summary>
        public IReadOnlyList<IBrarariaTopicArtifactMapping> Mappings => new List<IBrarariaTopicArtifactMapping>(_mappings).AsReadOnly();
    }
}

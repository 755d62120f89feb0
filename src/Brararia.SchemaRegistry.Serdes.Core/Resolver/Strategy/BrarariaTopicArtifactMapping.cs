using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Strategy
{
    /// <summary>
    /// <para>An immutable representation of a BrarariaPubSub+ Topic Expression to Artifact Reference mapping.</para>
    ///
    /// <para>Topic expressions are similar to subscription topics but cannot contain the * and > wildcards.</para>
    ///
    /// <para>Example (/,*) Expression: a/*/c/d/>
    /// <list type="bullet">
    /// <item><description>Tip: Use /instance/{id} as a suffix for versioning strategies.</description></item>
    /// <item><description>Match: a/b/c/d/e/f/g (becomes 'a/*/c/d/>')</description></item>
    /// <item><description>Match: a/b/c/d/e</description></item>
    /// <item><description>Match: a/b/c/d/e/instance/1</description></item>
    /// <item><description>Match: a/b/c/d/e/instance/2 (use /instance/{id} as a suffix for versioning strategies)</description></item>
    /// <item><description>Match: a//c/d/e/f/g</description></item>
    /// <item><description>No Match: aa/b/c/d/e/f/g (requires topic level a)</description></item>
    /// <item><description>No Match: a/b/c/d</description></item>
    /// <item><description>See the BrarariaPubSub+ topic documentation for more information</description></item>
    /// </list>
    /// </para>
    /// </summary>
    public class BrarariaTopicArtifactMapping : IBrarariaTopicArtifactMapping
    {
        /// <summary>
        /// Built once in Create and reused for every Match call. Instances made only through Create
        /// always have it set.
        /// </summary>
        private Regex? _matchingRegex;

        /// <summary>Gets  the artifact reference</summary>
        public IArtifactReference? ArtifactReference { get; private set; }
        /// <summary>Gets the BrarariaPubSub+ topic expression.</summary>
        public string? TopicExpression { get; private set; }

        /// <summary>
        /// Creates a new instance with the specified topic expression and schema name (maps to artifactId).
        /// </summary>
        public static BrarariaTopicArtifactMapping Create(string topicExpression)
        {
            // The expression doubles as the artifactId, so it must be valid for both uses.
            if (string.IsNullOrEmpty(topicExpression))
            {
                throw new ArgumentException("Topic expression cannot be null or empty.", nameof(topicExpression));
            }
            return Create(topicExpression, topicExpression);
        }

        /// <summary>
        /// Creates a new instance with the specified topic expression and artifact identifier.
        /// </summary>
        public static BrarariaTopicArtifactMapping Create(string topicExpression, string artifactId)
        {
            if (string.IsNullOrEmpty(topicExpression))
            {
                throw new ArgumentException("Topic expression cannot be null or empty.", nameof(topicExpression));
            }
            if (string.IsNullOrEmpty(artifactId))
            {
                throw new ArgumentException("Artifact ID cannot be null or empty.", nameof(artifactId));
            }
            // Mappings made from a bare artifactId always land in the "default" group with no
            // version.
            return Create(topicExpression, new ArtifactReference(groupId: "default", artifactId: artifactId));
        }

        /// <summary>
        /// Creates a new instance with the specified topic expression and artifact reference.
        /// </summary>
        public static BrarariaTopicArtifactMapping Create(string topicExpression, IArtifactReference artifactReference)
        {
            if (string.IsNullOrEmpty(topicExpression))
            {
                throw new ArgumentException("Topic expression cannot be null or empty.", nameof(topicExpression));
            }
            if (artifactReference == null)
            {
                throw new ArgumentNullException(nameof(artifactReference));
            }
            // Building the regex here means a malformed expression fails when the mapping is
            // created, not later during message handling.
            var matchingRegex = GenerateMatchingRegex(topicExpression);
            return new BrarariaTopicArtifactMapping()
            {
                ArtifactReference = artifactReference,
                TopicExpression = topicExpression,
                _matchingRegex = matchingRegex
            };
        }

        private BrarariaTopicArtifactMapping()
        {
        }

        /// <inheritdoc/>
        public bool Match(string destinationName)
        {
            if (destinationName == null)
            {
                throw new ArgumentNullException(nameof(destinationName));
            }
            // An empty string is allowed and simply tested against the regex. A match that runs
            // longer than the 30 second timeout throws RegexMatchTimeoutException.
            return _matchingRegex!.IsMatch(destinationName);
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            // Equality ignores the compiled regex. Two mappings are equal when expression and
            // reference match, since the regex is derived from the expression.
            var toMatch = obj as BrarariaTopicArtifactMapping;
            return toMatch != null &&
                   TopicExpression == toMatch.TopicExpression &&
                   ArtifactReference!.Equals(toMatch.ArtifactReference);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return 31 * TopicExpression!.GetHashCode() + ArtifactReference!.GetHashCode();
        }

        private static Regex GenerateMatchingRegex(string topicExpression)
        {
            // This caps each match call so that a costly pattern cannot block a caller
            // indefinitely.
            var timeout = TimeSpan.FromSeconds(30);

            // A lone ">" matches any non-empty topic that does not start with '$' and has no
            // "#P2P" level. For example, "a/b" matches, while "$sys/x" and "#P2P/q" do not.
            if (topicExpression.Equals(">"))
            {
                // catch all, J# filter dest for no leading $sys, P2P or >-only topic
                return new Regex("^(?!\\$)(?=.)((?!#P2P(/|$))[^/]*(/|$))*$",
                    RegexOptions.Compiled | RegexOptions.Singleline, timeout);
            }

            // A lone "*" matches exactly one non-empty level that is not "#P2P" and does not start
            // with '$'. For example, "abc" matches but "a/b" does not.
            if (topicExpression.Equals("*"))
            {
                // J# filter * only topic (dest*), should be filtered before this stage
                return new Regex("^(?!#P2P(/|$))(?!\\$)[^/]+$", RegexOptions.Compiled | RegexOptions.Singleline,
                    timeout);
            }

            var topicMappingBuilder = new StringBuilder();
            topicMappingBuilder.Append("^");

            // Scans one character at a time. '*' is a wildcard only when it closes a level, so
            // "a*" in the middle of text is matched literally.
            var last = topicExpression.Length - 1;
            for (var i = 0; i < topicExpression.Length; i++)
            {
                var character = topicExpression[i];
                // A '*' followed by more text in the same level, as in "*x", falls through to the
                // literal branch.
                if (character == '*' && (i == last || topicExpression[i + 1] == '/'))
                {
                    if (i == 0)
                    {
                        // J#: ensure no leading $sys for entire * as a wildcard
                        topicMappingBuilder.Append("(?!\\$)");
                        // J#: topics have P2P topics on matched for * as a wildcard
                        topicMappingBuilder.Append("(?!#P2P(/|$))");
                    }
                    else if (topicExpression[i - 1] == '/')
                    {
                        // J#: topics have P2P topics on matched for * as a wildcard
                        topicMappingBuilder.Append("(?!#P2P(/|$))");
                    }

                    topicMappingBuilder.Append("[^/]*");
                }
                else if (character == '>' && i == last && topicExpression[i - 1] == '/')
                {
                    // J#: since the topic for > must have a trailing /
                    // to account for #P2P/..., a filter must be done on the
                    // path segments before the trailing >
                    topicMappingBuilder.Append("((?!#P2P(/|$))[^/]*(/|$))*");
                }
                else
                {
                    // Escaping stops characters such as '.', '+' or '$' in a topic from acting as
                    // regex syntax.
                    topicMappingBuilder.Append(Regex.Escape(character.ToString()));
                }
            }

            topicMappingBuilder.Append("$");
            return new Regex(topicMappingBuilder.ToString(), RegexOptions.Compiled | RegexOptions.Singleline, timeout);
        }
    }
}

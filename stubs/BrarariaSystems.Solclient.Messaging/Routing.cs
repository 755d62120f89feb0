// Stand-in for the broker's subscription matching: topic subscriptions with wildcards, and XPE
// subscriptions (XPath expressions over a message's XML content).
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// One subscription of one session. Topic expressions use '/' between levels; '*' ending a level
    /// matches one level or the rest of a level ("a*"), and a last level '>' matches every trailing
    /// level. Wildcards skip levels named "#P2P" and a first level starting with '$', as the schema
    /// registry's topic mapping (BrarariaTopicArtifactMapping) matches them.
    /// </summary>
    internal sealed class Subscription
    {
        // Guards put before a wildcard that stands for a whole level.
        private const string NoP2PLevel = "(?!#P2P(/|$))";
        private const string NoSystemLevel = "(?!\\$)";

        private readonly Regex topicPattern;
        private readonly XPathExpression xpe;

        internal Subscription(SessionImpl owner, string expression, bool isXpe, long consumerId)
        {
            Owner = owner;
            Expression = expression;
            IsXpe = isXpe;
            ConsumerId = consumerId;
            if (isXpe)
            {
                try
                {
                    xpe = XPathExpression.Compile(expression);
                }
                catch (XPathException e)
                {
                    throw new OperationErrorException(SDKErrorSubCode.InvalidSubscription, 400, "Invalid XPE subscription '" + expression + "': " + e.Message);
                }
            }
            else if (expression.Contains('*') || expression.Contains('>'))
            {
                topicPattern = TopicPattern(expression);
            }
        }

        internal SessionImpl Owner { get; }

        internal string Expression { get; }

        internal bool IsXpe { get; }

        internal long ConsumerId { get; }

        internal bool IsSame(SessionImpl owner, string expression, bool isXpe)
        {
            return Owner == owner && IsXpe == isXpe && Expression == expression;
        }

        /// <summary>
        /// Whether a topic matches this topic subscription (false for XPE subscriptions).
        /// </summary>
        internal bool MatchesTopic(string topic)
        {
            return !IsXpe && (topicPattern == null ? topic == Expression : topicPattern.IsMatch(topic));
        }

        /// <summary>
        /// The XML content ready for XPE matching, or null when it is absent or not well formed.
        /// </summary>
        internal static XPathNavigator ParseXml(byte[] xmlContent)
        {
            if (xmlContent == null || xmlContent.Length == 0)
            {
                return null;
            }
            try
            {
                return new XPathDocument(new MemoryStream(xmlContent, false)).CreateNavigator();
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Whether an XPE subscription matches the parsed XML content: node sets match when
        /// non-empty, numbers when non-zero, strings when non-empty.
        /// </summary>
        internal bool MatchesXml(XPathNavigator xml)
        {
            if (!IsXpe || xml == null)
            {
                return false;
            }
            try
            {
                return xml.Evaluate(xpe) switch
                {
                    bool flag => flag,
                    double number => number != 0 && !double.IsNaN(number),
                    string text => text.Length > 0,
                    XPathNodeIterator nodes => nodes.MoveNext(),
                    _ => false
                };
            }
            catch (XPathException)
            {
                return false;
            }
        }

        private static Regex TopicPattern(string expression)
        {
            const RegexOptions options = RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant;
            if (expression == ">")
            {
                return new Regex("^" + NoSystemLevel + "(?=.)(" + NoP2PLevel + "[^/]*(/|$))*$", options);
            }
            string[] levels = expression.Split('/');
            StringBuilder pattern = new StringBuilder("^");
            for (int i = 0; i < levels.Length; i++)
            {
                string level = levels[i];
                if (i > 0)
                {
                    pattern.Append('/');
                }
                if (level == ">" && i > 0 && i == levels.Length - 1)
                {
                    pattern.Append('(').Append(NoP2PLevel).Append("[^/]*(/|$))*");
                }
                else if (level.EndsWith('*'))
                {
                    // Only a '*' standing for a whole level skips system and P2P levels; "a*" is a
                    // prefix match within its level.
                    if (level.Length == 1)
                    {
                        pattern.Append(i == 0 ? NoSystemLevel + NoP2PLevel : NoP2PLevel);
                    }
                    pattern.Append(Regex.Escape(level.Substring(0, level.Length - 1))).Append("[^/]*");
                }
                else
                {
                    pattern.Append(Regex.Escape(level));
                }
            }
            return new Regex(pattern.Append('$').ToString(), options);
        }
    }
}

// Stand-in for the broker's message selectors: a small SQL-92 style condition over a message's user
// properties and a few headers, as flows and queue browsers filter with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BrarariaSystems.Solclient.Messaging.SDT;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// Compiles selectors: comparisons (= &lt;&gt; &lt; &gt; &lt;= &gt;=), AND, OR, NOT, IS [NOT] NULL,
    /// [NOT] LIKE (% and _), [NOT] IN, parentheses, and string ('it''s'), number and TRUE/FALSE
    /// literals. Identifiers name user properties, or the headers JMSCorrelationID, JMSMessageID,
    /// JMSType, JMSPriority, JMSTimestamp, JMSExpiration and JMSDeliveryMode ('PERSISTENT' or
    /// 'NON_PERSISTENT'). An unknown value is null and SQL's three-valued logic applies: a message is
    /// selected only when the whole condition is true.
    /// </summary>
    internal sealed class Selector
    {
        /// <summary>
        /// Operator tokens include no '+', '*' or '/', and no BETWEEN form is parsed, so this stub
        /// rejects selectors that use arithmetic or BETWEEN, which JMS selector syntax accepts; a
        /// binary '-' such as "a - 1" is also rejected, as '-' is only read as a sign in front of a
        /// number.
        /// </summary>
        private static readonly Regex Token = new Regex(
            @"\G\s*(?:(?<str>'(?:[^']|'')*')|(?<num>(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)|(?<id>[A-Za-z_$][\w$.]*)|(?<op><>|<=|>=|[=<>(),-]))",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private readonly List<(string Kind, string Text)> tokens = new List<(string, string)>();
        private readonly string text;
        private int position;

        private Selector(string text)
        {
            this.text = text;
            int at = 0;
            for (Match match = Token.Match(text); match.Success; match = Token.Match(text, at))
            {
                string kind = new[] { "str", "num", "id", "op" }.First(group => match.Groups[group].Success);
                tokens.Add((kind, match.Groups[kind].Value));
                at = match.Index + match.Length;
            }
            if (text.Substring(at).Trim().Length > 0)
            {
                throw Invalid("unexpected '" + text.Substring(at).Trim() + "'");
            }
        }

        /// <summary>
        /// The condition as a test on messages, or null for an empty selector (select all).
        /// </summary>
        /// <exception cref="OperationErrorException">The selector does not parse.</exception>
        internal static Func<MessageImpl, bool> Compile(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            Selector parser = new Selector(text);
            Func<MessageImpl, object> condition = parser.Or();
            if (parser.position < parser.tokens.Count)
            {
                throw parser.Invalid("unexpected '" + parser.tokens[parser.position].Text + "'");
            }
            return message => condition(message) is true;
        }

        private Func<MessageImpl, object> Or()
        {
            return Chain("OR", And, true);
        }

        private Func<MessageImpl, object> And()
        {
            return Chain("AND", Not, false);
        }

        /// <summary>
        /// Operands joined by OR (where true decides) or AND (where false decides); null when no
        /// operand decides and one is unknown.
        /// </summary>
        private Func<MessageImpl, object> Chain(string word, Func<Func<MessageImpl, object>> operand, bool deciding)
        {
            Func<MessageImpl, object> left = operand();
            while (Accept(word))
            {
                Func<MessageImpl, object> first = left, second = operand();
                left = m =>
                {
                    object a = first(m), b = second(m);
                    return (a is bool x && x == deciding) || (b is bool y && y == deciding) ? deciding : a is bool && b is bool ? !deciding : null;
                };
            }
            return left;
        }

        private Func<MessageImpl, object> Not()
        {
            if (Accept("NOT"))
            {
                Func<MessageImpl, object> operand = Not();
                return m => operand(m) is bool value ? !value : null;
            }
            return Comparison();
        }

        private Func<MessageImpl, object> Comparison()
        {
            Func<MessageImpl, object> left = Primary();
            if (Accept("IS"))
            {
                bool negated = Accept("NOT");
                Expect("NULL");
                return m => (left(m) == null) != negated;
            }
            bool not = Accept("NOT");
            if (Accept("LIKE"))
            {
                // No ESCAPE clause is read after the pattern, so "x LIKE 'a\_%' ESCAPE '\'" fails
                // with unexpected 'ESCAPE' here, while JMS selectors accept it; without it, '%'
                // and '_' in the pattern always act as wildcards.
                Regex pattern = new Regex("^" + Regex.Escape(Literal()).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.Singleline);
                return m => left(m) is string value ? pattern.IsMatch(value) != not : null;
            }
            if (Accept("IN"))
            {
                Expect("(");
                List<string> set = new List<string> { Literal() };
                while (Accept(","))
                {
                    set.Add(Literal());
                }
                Expect(")");
                return m => left(m) is string value ? set.Contains(value) != not : null;
            }
            if (not)
            {
                throw Invalid("LIKE or IN expected after NOT");
            }
            string op = new[] { "=", "<>", "<=", ">=", "<", ">" }.FirstOrDefault(Accept);
            if (op == null)
            {
                return left;
            }
            Func<MessageImpl, object> right = Primary();
            return m => Compare(left(m), right(m), op);
        }

        private Func<MessageImpl, object> Primary()
        {
            if (Accept("("))
            {
                Func<MessageImpl, object> inner = Or();
                Expect(")");
                return inner;
            }
            if (Accept("TRUE") || Accept("FALSE"))
            {
                object flag = tokens[position - 1].Text.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                return m => flag;
            }
            bool negative = Accept("-");
            if (!negative && position < tokens.Count && tokens[position].Kind == "str")
            {
                string literal = Literal();
                return m => literal;
            }
            (string kind, string value) = position < tokens.Count ? tokens[position] : ("end", "end of selector");
            position++;
            switch (kind)
            {
                case "num":
                    object number = (negative ? -1 : 1) * double.Parse(value, CultureInfo.InvariantCulture);
                    return m => number;
                case "id" when !negative && !IsKeyword(value):
                    return m => Lookup(m, value);
                default:
                    throw Invalid("unexpected '" + value + "'");
            }
        }

        private static object Compare(object left, object right, string op)
        {
            int order;
            if (left is double x && right is double y)
            {
                order = x.CompareTo(y);
            }
            else if (left is string s && right is string t)
            {
                // Strings are ordered by ordinal comparison for <, >, <= and >= as well as = and
                // <>, whereas JMS selector syntax restricts string comparison to = and <>.
                order = string.CompareOrdinal(s, t);
            }
            else if (left is bool a && right is bool b && (op == "=" || op == "<>"))
            {
                order = a == b ? 0 : 1;
            }
            else
            {
                return null;
            }
            return op switch
            {
                "=" => order == 0,
                "<>" => order != 0,
                "<" => order < 0,
                ">" => order > 0,
                "<=" => order <= 0,
                _ => order >= 0
            };
        }

        /// <summary>
        /// A header or user property as a selector value: double, string, bool or null.
        /// </summary>
        private static object Lookup(MessageImpl message, string name)
        {
            switch (name)
            {
                case "JMSCorrelationID":
                    return message.CorrelationId;
                case "JMSMessageID":
                    return message.ApplicationMessageId;
                case "JMSType":
                    return message.ApplicationMessageType;
                case "JMSPriority":
                    return message.Priority < 0 ? null : (double)message.Priority;
                case "JMSTimestamp":
                    return message.SenderTimestamp < 0 ? null : (double)message.SenderTimestamp;
                case "JMSExpiration":
                    return (double)message.Expiration;
                case "JMSDeliveryMode":
                    return message.DeliveryMode == MessageDeliveryMode.Persistent ? "PERSISTENT" : "NON_PERSISTENT";
            }
            ISDTField field = message.UserPropertyMap?.GetField(name);
            return field?.Type switch
            {
                SDTFieldType.STRING => field.Value,
                SDTFieldType.CHAR => field.Value.ToString(),
                SDTFieldType.BOOL => field.Value,
                SDTFieldType.FLOAT or SDTFieldType.DOUBLE or SDTFieldType.INT8 or SDTFieldType.UINT8 or SDTFieldType.INT16
                    or SDTFieldType.UINT16 or SDTFieldType.INT32 or SDTFieldType.UINT32 or SDTFieldType.INT64
                    or SDTFieldType.UINT64 => Convert.ToDouble(field.Value, CultureInfo.InvariantCulture),
                _ => null
            };
        }

        private static bool IsKeyword(string word)
        {
            return new[] { "AND", "OR", "NOT", "IS", "NULL", "LIKE", "IN", "TRUE", "FALSE" }.Contains(word.ToUpperInvariant());
        }

        private bool Accept(string word)
        {
            if (position < tokens.Count && tokens[position].Kind != "str" && tokens[position].Text.Equals(word, StringComparison.OrdinalIgnoreCase))
            {
                position++;
                return true;
            }
            return false;
        }

        private void Expect(string word)
        {
            if (!Accept(word))
            {
                throw Invalid(word + " expected");
            }
        }

        private string Literal()
        {
            if (position >= tokens.Count || tokens[position].Kind != "str")
            {
                throw Invalid("a string literal expected");
            }
            string value = tokens[position++].Text;
            return value.Substring(1, value.Length - 2).Replace("''", "'");
        }

        private OperationErrorException Invalid(string why)
        {
            return new OperationErrorException(SDKErrorSubCode.InvalidSelector, 400, $"Invalid selector '{text}': {why}");
        }
    }
}

using System.Text.RegularExpressions;

namespace Brararia.SchemaRegistry.Serdes.Core.Logging
{
    /// <summary>
    /// A message with named holes such as {reference}, filled in order of appearance.
    /// </summary>
    public sealed class LogTemplate
    {
        private static readonly Regex Hole = new Regex(@"\{[^{}]+\}", RegexOptions.Compiled);
        private readonly string _template;

        /// <summary>
        /// Creates a template.
        /// </summary>
        public LogTemplate(string template)
        {
            _template = template;
        }

        /// <summary>
        /// Fills the holes with args in order; a hole without an argument is left as written.
        /// </summary>
        public string Format(object?[] args)
        {
            int next = 0;
            return Hole.Replace(_template, hole => next < args.Length ? args[next++]?.ToString() ?? "null" : hole.Value);
        }
    }
}

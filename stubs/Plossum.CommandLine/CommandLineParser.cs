// Stands in for the Plossum.CommandLine library: reads the process's own arguments into the
// properties of an options object that carry [CommandLineOption].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Accepts "-name", "-name=value" and "-name value". A bool option is true when present (or
    /// takes "=true"/"=false"); enums match case-insensitively; numbers use the invariant culture;
    /// an array option takes a comma-separated value. Tokens not starting with '-' are left over.
    /// </summary>
    public class CommandLineParser
    {
        private readonly object m_options;
        private readonly List<string> m_errors = new List<string>();

        /// <summary>
        /// Binds the parser to the object whose option properties it fills.
        /// </summary>
        public CommandLineParser(object options)
        {
            m_options = options;
            RemainingArguments = new C5.ArrayList<string>();
        }

        /// <summary>
        /// True when an option was unknown or had a missing or bad value.
        /// </summary>
        public bool HasErrors
        {
            get { return m_errors.Count > 0; }
        }

        /// <summary>
        /// One line per error.
        /// </summary>
        public string Errors
        {
            get { return string.Join(Environment.NewLine, m_errors); }
        }

        /// <summary>
        /// Arguments that are not options.
        /// </summary>
        public C5.ArrayList<string> RemainingArguments { get; }

        /// <summary>
        /// Reads every argument after the program name. Parsing goes on after an error, so options
        /// later on the line are still set.
        /// </summary>
        public void Parse()
        {
            Dictionary<string, PropertyInfo> options = new Dictionary<string, PropertyInfo>();
            foreach (PropertyInfo property in m_options.GetType().GetProperties(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                CommandLineOptionAttribute option = property.GetCustomAttribute<CommandLineOptionAttribute>();
                if (option != null)
                {
                    options.Add(option.Name, property);
                }
            }

            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length < 2 || arg[0] != '-')
                {
                    RemainingArguments.Add(arg);
                    continue;
                }
                int equals = arg.IndexOf('=');
                string name = (equals < 0) ? arg.Substring(1) : arg.Substring(1, equals - 1);
                string value = (equals < 0) ? null : arg.Substring(equals + 1);
                if (!options.TryGetValue(name, out PropertyInfo property))
                {
                    m_errors.Add("Unknown option: -" + name);
                    continue;
                }
                if (value == null && property.PropertyType != typeof(bool))
                {
                    if (i + 1 == args.Length)
                    {
                        m_errors.Add("Missing value for option -" + name);
                        continue;
                    }
                    value = args[++i];
                }
                try
                {
                    property.SetValue(m_options, (value == null) ? true : Convert(value, property.PropertyType));
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException
                    || ex is ArgumentException || ex is InvalidCastException)
                {
                    m_errors.Add(string.Format("Invalid value '{0}' for option -{1}", value, name));
                }
            }
        }

        private static object Convert(string value, Type type)
        {
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                string[] items = (value.Length == 0) ? new string[0] : value.Split(',');
                Array array = Array.CreateInstance(elementType, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Convert(items[i].Trim(), elementType), i);
                }
                return array;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                object parsed = Enum.Parse(type, value, true);
                // Enum.Parse also takes any number, which may name no member.
                if (!Enum.IsDefined(type, parsed))
                {
                    throw new ArgumentException(value);
                }
                return parsed;
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

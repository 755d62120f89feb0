// Stands in for the Plossum.CommandLine library: the attribute that marks an option of the
// options object that CommandLineParser fills.
using System;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Marks a property as the option "-Name"; the property's type decides how the value is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CommandLineOptionAttribute : Attribute
    {
        /// <summary>
        /// Creates the option "-name" with its one-line meaning.
        /// </summary>
        public CommandLineOptionAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// The option name without its leading dash.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The option's meaning, for usage text.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The group the option is listed under in usage text.
        /// </summary>
        public string GroupId { get; set; }
    }
}

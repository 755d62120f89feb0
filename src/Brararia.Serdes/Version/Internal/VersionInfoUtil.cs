/*
 * Reads version details from the assembly that defines a given type: the informational version
 * attribute is split into version and build revision at its first plus sign, and the title
 * attribute supplies the module name. Each value falls back to "--" when its attribute is absent,
 * and any exception during lookup is swallowed.
 */
using System;
using System.Reflection;

namespace Brararia.Serdes.Version.Internal
{
    /// <summary>
    /// Utility class that extracts version information for the project from its assembly attributes.
    /// </summary>
    internal static class VersionInfoUtil
    {
        // Version unknown marker field.
        private const string Unknown = "--";

        internal static string[] LookupVersionInfo(Type clazz)
        {
            string versionString = Unknown;
            string buildRevision = Unknown;
            string assemblyTitle = Unknown;

            try
            {
                Assembly assembly = clazz.Assembly;

                AssemblyInformationalVersionAttribute infoVersion =
                    assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (infoVersion != null)
                {
                    string informationalVersion = infoVersion.InformationalVersion;
                    // For example, "1.2.3+abc" gives version "1.2.3" and revision "abc"; without a
                    // plus sign the whole string is the version and revision stays "--".
                    int index = informationalVersion.IndexOf('+');
                    if (index >= 0)
                    {
                        versionString = informationalVersion.Substring(0, index);
                        buildRevision = informationalVersion.Substring(index + 1);
                    }
                    else
                    {
                        versionString = informationalVersion;
                    }
                }

                AssemblyTitleAttribute assemblyTitleAttribute = assembly.GetCustomAttribute<AssemblyTitleAttribute>();
                if (assemblyTitleAttribute != null)
                {
                    assemblyTitle = assemblyTitleAttribute.Title;
                }
            }
            catch (Exception)
            {
                // swallow
            }

            // Callers index the result by position: 0 version, 1 revision, 2 title; values set
            // before an exception are kept.
            return new string[] {versionString, buildRevision, assemblyTitle};
        }
    }
} 

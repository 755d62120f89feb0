using System;
using System.Runtime.CompilerServices;
using Brararia.Serdes.Version.Internal;

namespace Brararia.Serdes.Version
{
    /// <summary>
    /// IVersionInfo provides methods for retrieving the PubSub+ application version.
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>
        /// Factory method for getting an instance of VersionInfo interface.
        /// </summary>
        /// <returns>An instance of VersionInfo interface</returns>
        public static IVersionInfo GetInfo()
        {
            // Each call builds a new instance and reads the assembly attributes again.
            return new VersionInfoImpl();
        }
    }

    /// <summary>
    /// Implements the VersionInfo interface.
    /// </summary>
    internal class VersionInfoImpl : IVersionInfo
    {
        // The package version number.
        private readonly string version;
        // The package sub-version (revision) number.
        private readonly string revision;
        // The package name.
        private readonly string module;


        /// <summary>
        /// Default constructor.
        /// </summary>
        internal VersionInfoImpl()
        {
            // The index order is fixed by LookupVersionInfo as version, revision, module. Each one
            // is "--" when unknown.
            var versionInfo = VersionInfoUtil.LookupVersionInfo(typeof(VersionInfoImpl));
            version = versionInfo[0];
            revision = versionInfo[1];
            module = versionInfo[2];
        }

        
        /// <summary>
        /// Get the application version.
        /// </summary>
        /// <returns>A string with the application version.</returns>
        public string GetVersion()
        {
            return version;
        }

        /// <summary>
        /// Gets the application build revision.
        /// </summary>
        /// <returns>A string with the application build revision.</returns>
        public string GetRevision()
        {
            // Returns "--" when the informational version has no '+' part.
            return revision;
        }

        /// <summary>
        /// Gets the package containing the application class.
        /// </summary>
        /// <returns>A string with the package containing the application class.</returns>
        public string GetModule()
        {
            // This is the assembly title, not the assembly name or namespace.
            return module;
        }

        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>a String representation of the object.</returns>
        public override string ToString()
        {
            // For informational version "2.1.0+a1b2" and title "M", this prints
            // VersionInfo[version=2.1.0, revision=a1b2, module=M].
            return "VersionInfo[version=" + version + ", revision=" + revision +
                   ", module=" + module + "]";
        }
    }
} 

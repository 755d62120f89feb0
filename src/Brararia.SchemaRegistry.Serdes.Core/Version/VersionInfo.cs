using Brararia.Serdes.Version;
using Brararia.Serdes.Version.Internal;

namespace Brararia.SchemaRegistry.Serdes.Core.Version
{
    /// <summary>
    /// Version information of this assembly.
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>
        /// Each call builds a new instance and looks up version data again.
        /// </summary>
        public static IVersionInfo GetInfo()
        {
            return new AssemblyVersionInfo(VersionInfoUtil.LookupVersionInfo(typeof(VersionInfo)));
        }

        /// <summary>
        /// Holds version, revision and module in that order.
        /// </summary>
        private sealed class AssemblyVersionInfo : IVersionInfo
        {
            private readonly string[] _info;

            internal AssemblyVersionInfo(string[] info)
            {
                _info = info;
            }

            public string GetVersion() => _info[0];

            public string GetRevision() => _info[1];

            public string GetModule() => _info[2];
        }
    }
}

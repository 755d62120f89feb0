/*
 * Reports the version, revision and module of this assembly; each GetInfo call builds a new
 * VersionInfoImpl, whose constructor reads all three values once through VersionInfoUtil, keyed by
 * its own type.
 */
using Brararia.Serdes.Version;
using Brararia.Serdes.Version.Internal;

namespace Brararia.SchemaRegistry.Serdes.JsonSchema.Version
{

    public static class VersionInfo
    {


        public static IVersionInfo GetInfo()
        {
            return new VersionInfoImpl();
        }
    }

    internal class VersionInfoImpl : IVersionInfo
    {
        private readonly string version, revision, module;

        internal VersionInfoImpl()
        {
            // The tokens are read by position as version, revision and module, so the lookup must
            // return at least three entries.
            string[] tokens = VersionInfoUtil.LookupVersionInfo(typeof(VersionInfoImpl));
            version = tokens[0];
            revision = tokens[1];
            module = tokens[2];
        }


        public string GetVersion()
        {
            return version;
        }


        public string GetRevision()
        {
            return revision;
        }


        public string GetModule()
        {
            return module;
        }


        public override string ToString()
        {
            return $"VersionInfo[version={version}, revision={revision}, module={module}]";
        }
    }
}

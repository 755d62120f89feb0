/*
 * Reports this assembly's version, revision and module. Each call to GetInfo looks them up anew
 * through VersionInfoUtil and holds them in a new instance.
 */
using Brararia.Serdes.Version;
using Brararia.Serdes.Version.Internal;

namespace Brararia.SchemaRegistry.Serdes.Avro.Version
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
        private readonly string version;
        private readonly string revision;
        private readonly string module;

        internal VersionInfoImpl()
        {
            // The lookup result is read by position: index 0 is the version, 1 the revision and 2
            // the module.
            string[] arr = VersionInfoUtil.LookupVersionInfo(typeof(VersionInfoImpl));
            version = arr[0];
            revision = arr[1];
            module = arr[2];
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
            return "VersionInfo[version=" + version + ", revision=" + revision + ", module=" + module + "]";
        }
    }
}

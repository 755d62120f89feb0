using System;
using System.IO;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
    /// <summary>
    /// Build information of the tool's own assembly.
    /// </summary>
    public class Version
    {
        /// <summary>
        /// When the tool's assembly file was written by the build (UTC).
        /// </summary>
        public DateTime AssemblyBuildDate
        {
            get { return File.GetLastWriteTimeUtc(typeof(Version).Assembly.Location); }
        }
    }
}

using System;
using System.IO;

namespace Sdkperf.Tests
{
    /// <summary>
    /// A file in the temp folder holding the text, deleted on dispose.
    /// </summary>
    internal sealed class TempFile : IDisposable
    {
        public TempFile(string text)
        {
            File.WriteAllText(Path, text);
        }

        public string Path { get; } = System.IO.Path.GetTempFileName();

        public void Dispose() => File.Delete(Path);
    }
}

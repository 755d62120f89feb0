using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// Trace propagation through the tool as a process: what the publisher injects is what the
    /// receiver's message dump shows.
    /// </summary>
    public class TraceTests
    {
        [Fact]
        public void TraceContextAndBaggageTravelOnlyWithPropagationOn()
        {
            // Nothing listens on the exporter's port: the run must still complete.
            (int exitCode, string output) = ToolProcess.Run("-stl=tr/>", "-ptl=tr/1", "-mn=2", "-mr=100", "-md",
                "-tcp", "-tcc", "-ttc", "-tb=k1=v1,k2=v2", "-tec=http://127.0.0.1:9");

            Assert.True(exitCode == 0, output);
            string[] creation = Regex.Matches(output, @"Creation Context: +trace id ([0-9a-f]{32}), span id [0-9a-f]{16}, sampled True").Select(m => m.Groups[1].Value).ToArray();
            string[] transport = Regex.Matches(output, @"Transport Context: +trace id ([0-9a-f]{32}), span id [0-9a-f]{16}, sampled True").Select(m => m.Groups[1].Value).ToArray();
            // One publish span per message, set as both contexts.
            Assert.Equal(2, creation.Distinct().Count());
            Assert.Equal(creation, transport);
            Assert.Equal(2, Regex.Matches(output, @"Baggage: +k1=v1,k2=v2\r?$", RegexOptions.Multiline).Count);

            (exitCode, output) = ToolProcess.Run("-stl=tr/>", "-ptl=tr/1", "-mn=2", "-mr=100", "-md", "-tcc", "-ttc", "-tb=k1=v1");

            Assert.True(exitCode == 0, output);
            Assert.Equal(2, Regex.Matches(output, "Start Message").Count);
            Assert.DoesNotMatch("Context:|Baggage:", output);
        }
    }
}

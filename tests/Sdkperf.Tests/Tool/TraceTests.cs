using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Sdkperf.Tests.Tool.PubSubTests;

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
            string output = Run("-stl=tr/>", "-ptl=tr/1", "-mn=2", "-mr=100", "-md",
                "-tcp", "-tcc", "-ttc", "-tb=k1=v1,k2=v2", "-tec=http://127.0.0.1:" + ToolProcess.ClosedPort());

            string[] creation = Regex.Matches(output, @"Creation Context: +trace id ([0-9a-f]{32}), span id [0-9a-f]{16}, sampled True").Select(m => m.Groups[1].Value).ToArray();
            string[] transport = Regex.Matches(output, @"Transport Context: +trace id ([0-9a-f]{32}), span id [0-9a-f]{16}, sampled True").Select(m => m.Groups[1].Value).ToArray();
            // One publish span per message, set as both contexts.
            Assert.Equal(2, creation.Distinct().Count());
            Assert.Equal(creation, transport);
            Assert.Equal(2, Regex.Matches(output, @"Baggage: +k1=v1,k2=v2\r?$", RegexOptions.Multiline).Count);

            output = Run("-stl=tr/>", "-ptl=tr/1", "-mn=2", "-mr=100", "-md", "-tcc", "-ttc", "-tb=k1=v1");

            Assert.Equal(2, Regex.Matches(output, "Start Message").Count);
            Assert.DoesNotMatch("Context:|Baggage:", output);
        }

        [Fact]
        public void CarrierLogsThroughNLogOnlyWithAnNLogConfigInTheWorkingDirectory()
        {
            // The trace library's carrier logs its set and get steps at NLog Debug (its Info) when
            // NLog.config is in the working directory.
            string dir = Directory.CreateTempSubdirectory().FullName;
            string config = Path.Combine(dir, "NLog.config");
            File.WriteAllText(config, "<nlog><targets><target name='c' type='Console' layout='${logger}|${message}' /></targets>"
                + "<rules><logger name='*' minlevel='Debug' writeTo='c' /></rules></nlog>");
            string RunThere()
            {
                using ToolProcess tool = new ToolProcess(new Dictionary<string, string>(), dir, "-stl=lg/1", "-ptl=lg/1", "-mn=1", "-mr=100", "-tcp", "-ttc");
                Assert.Equal(0, tool.WaitForExit());
                return tool.Output;
            }
            try
            {
                string output = RunThere();
                Assert.Contains("SolLogger|Set TraceId:", output);
                Assert.Contains("SolLogger|Extracted valid trace context from message", output);

                File.Delete(config);
                Assert.DoesNotContain("SolLogger|", RunThere());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

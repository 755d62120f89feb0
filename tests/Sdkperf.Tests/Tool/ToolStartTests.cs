/*
 * Runs the built tool as a child process through ToolProcess and checks its exit code and combined
 * output. Help, argument-error and version cases use the one-shot Run; the Ctrl-C case keeps the
 * process, waits for a ready line, sends SIGINT, then waits for exit and reads the final report.
 */
using Xunit;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// The tool started as a process: help, argument errors, version report, and clients that
    /// connect, receive until Ctrl-C and report.
    /// </summary>
    public class ToolStartTests
    {
        [Theory]
        [InlineData("-h", "-srara=<s>", "-msa=<n,...>", "-msas=<s>", "-eel ", "-xmf=<s,...>", "-cip=<s>")]
        [InlineData("-hm", "-cc=<n>\n      number of clients (default: 1)", "-tnd\n      TCP no-delay on the connection (default: True)")]
        [InlineData("-he", "Examples:", "sdkperf_cs -cip=localhost -cc=2 -stl=a/b")]
        public void HelpLevelsPrintAndExitZero(string option, params string[] expected)
        {
            (int exitCode, string output) = ToolProcess.Run(option);

            Assert.Equal(0, exitCode);
            foreach (string text in expected)
            {
                // Carriage returns are stripped so expected text written with "\n" matches output
                // whose lines end in "\r\n".
                Assert.Contains(text, output.Replace("\r", ""));
            }
        }

        [Theory]
        [InlineData("Unknown option: -nosuch", "-nosuch")]
        [InlineData("unindentified extra arguments given :\nstray", "stray")]
        [InlineData("Must specify start,step,end in bytes for msas", "-msas=1,2")]
        [InlineData("no-such-topics.txt", "-stf=no-such-topics.txt")]
        public void BadArgumentsExitOneWithTheErrorAndTheHelpHint(string error, params string[] args)
        {
            (int exitCode, string output) = ToolProcess.Run(args);

            Assert.Equal(1, exitCode);
            Assert.Contains(error, output.Replace("\r", ""));
            // Checked against the raw output because the hint fits on one line.
            Assert.Contains("type sdkperf_cs -h for the option list", output);
        }

        /// <summary>
        /// Passing "-nosuch" after "-v" makes this an exit-code check too: the bad option must not
        /// turn the run into exit code 1.
        /// </summary>
        [Fact]
        public void VersionReportListsAllSixParts()
        {
            // A bad option does not stop a version request.
            (int exitCode, string output) = ToolProcess.Run("-v", "-nosuch");

            Assert.Equal(0, exitCode);
            Assert.Contains("sdkperf_cs.dll Version Information:", output);
            Assert.Contains("BrarariaSystems.Solclient.Messaging Version Information:", output);
            Assert.Contains("Brararia.Messaging.Trace.Propagation Version Information:", output);
            Assert.Contains("Brararia.SchemaRegistry.Serdes.Core Version Information:", output);
            Assert.Contains("Brararia.SchemaRegistry.Serdes.JsonSchema Version Information:", output);
            Assert.Contains("Brararia.SchemaRegistry.Serdes.Avro Version Information:", output);
            Assert.DoesNotContain("ERROR", output);
        }

        [Fact]
        public void ReceiveOnlyClientsStopOnCtrlCAndReport()
        {
            using ToolProcess tool = new ToolProcess("-cip=localhost", "-cc=2", "-cnp=recv");
            // WaitForOutput returns false if the tool exits or 60 seconds pass first; the output
            // collected so far then becomes the failure message.
            Assert.True(tool.WaitForOutput("Receiving messages."), tool.Output);

            // Interrupt runs the "kill -INT" command and waits for it, so this step needs a system
            // that has that command.
            tool.Interrupt();

            // WaitForExit throws a TimeoutException carrying the output if the tool has not ended
            // within 60 seconds.
            Assert.Equal(0, tool.WaitForExit());
            string output = tool.Output;
            Assert.Contains("Router capabilities: (PFG=True", output);
            Assert.Contains("Received ctrl-c", output);
            Assert.Contains("Aggregate Msgs Recv Stats (Total # clients: 2)", output);
            Assert.DoesNotContain("Memory error detected", output);
        }
    }
}

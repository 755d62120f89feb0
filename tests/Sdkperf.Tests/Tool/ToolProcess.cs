using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// The built tool (sdkperf_cs.dll) run as a child process through "dotnet", with its standard
    /// output and error collected together.
    /// </summary>
    internal sealed class ToolProcess : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly Process m_process;
        private readonly StringBuilder m_output = new StringBuilder();

        public ToolProcess(params string[] args)
            : this(null, null, args)
        {
        }

        /// <summary>
        /// Runs the tool with these environment variables added to the test's own, in this working
        /// directory (null: the test's own).
        /// </summary>
        public ToolProcess(IDictionary<string, string> environment, string workingDirectory, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workingDirectory ?? "",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(ToolPath);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            foreach (KeyValuePair<string, string> variable in environment ?? new Dictionary<string, string>())
            {
                start.Environment[variable.Key] = variable.Value;
            }
            m_process = new Process { StartInfo = start };
            m_process.OutputDataReceived += Collect;
            m_process.ErrorDataReceived += Collect;
            m_process.Start();
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
        }

        /// <summary>
        /// The tool beside this test assembly's build: same configuration and framework folders
        /// under the tool's project folder.
        /// </summary>
        private static string ToolPath { get; } = FindTool();

        public string Output
        {
            get
            {
                lock (m_output)
                {
                    return m_output.ToString();
                }
            }
        }

        /// <summary>
        /// Runs the tool to its end.
        /// </summary>
        public static (int ExitCode, string Output) Run(params string[] args)
        {
            using ToolProcess tool = new ToolProcess(args);
            return (tool.WaitForExit(), tool.Output);
        }

        /// <summary>
        /// A loopback port nothing listens on: one the system just handed out and took back.
        /// </summary>
        public static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Waits until the output holds the text; false when the tool ends or time runs out first.
        /// </summary>
        public bool WaitForOutput(string text)
        {
            DateTime end = DateTime.UtcNow + Timeout;
            while (!Output.Contains(text))
            {
                if (m_process.HasExited || DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Sends SIGINT, as Ctrl-C in a terminal does.
        /// </summary>
        public void Interrupt()
        {
            using Process kill = Process.Start("kill", "-INT " + m_process.Id);
            kill.WaitForExit();
        }

        public int WaitForExit()
        {
            if (!m_process.WaitForExit(Timeout))
            {
                throw new TimeoutException("sdkperf_cs did not end:\n" + Output);
            }
            // The parameterless wait also drains the redirected output.
            m_process.WaitForExit();
            return m_process.ExitCode;
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
            }
            m_process.Dispose();
        }

        private void Collect(object sender, DataReceivedEventArgs line)
        {
            if (line.Data != null)
            {
                lock (m_output)
                {
                    m_output.AppendLine(line.Data);
                }
            }
        }

        private static string FindTool()
        {
            DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory);
            while (bin.Name != "bin")
            {
                bin = bin.Parent;
            }
            string buildFolders = Path.GetRelativePath(bin.Parent.FullName, AppContext.BaseDirectory);
            DirectoryInfo root = bin;
            while (!File.Exists(Path.Combine(root.FullName, "sdkperf_cs.sln")))
            {
                root = root.Parent;
            }
            return Path.Combine(root.FullName, "src", "BrarariaSystems.Solclient.Messaging.Tools.Sdkperf", buildFolders, "sdkperf_cs.dll");
        }
    }
}

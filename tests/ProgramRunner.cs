using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// Starts the built program the way a user does (mono SelroRix.Automation.Framework.exe ...) and reads its output
    /// </summary>
    internal static class ProgramRunner
    {
        /// <summary>Build output of the program</summary>
        public static readonly string BuildFolder = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "bin",
            typeof(ProgramRunner).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration, "net48"));

        public static string Exe => Path.Combine(BuildFolder, "SelroRix.Automation.Framework.exe");

        /// <summary>
        /// Runs the program in its own session from the working folder; ends what it leaves running (browsers) by pid
        /// </summary>
        public static (int ExitCode, string Output) Run(string workingFolder, params string[] args) => Start(Exe, workingFolder, args);

        /// <summary>Runs that program file (a copy of the build output) the same way</summary>
        public static (int ExitCode, string Output) Start(string exe, string workingFolder, string[] args)
        {
            // setsid starts mono in a new session whose id is the started pid, which EndSession
            // later uses. Each argument is wrapped in double quotes, so an argument holding a
            // quote or backslash would be split differently.
            var info = new ProcessStartInfo("setsid", $"mono \"{exe}\" {string.Join(" ", args.Select(a => $"\"{a}\""))}")
            {
                WorkingDirectory = workingFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var output = new StringBuilder();
            using (var process = new Process { StartInfo = info })
            {
                // Both handlers run on pool threads and may append at once, hence the shared lock.
                // At end of stream e.Data is null and adds one empty line.
                process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The timed overload returns when the program exits, without waiting for the
                // redirected streams to close.
                process.WaitForExit(int.MaxValue);
                // a browser left open keeps the output open: end the program's session first
                EndSession(process.Id);
                // The overload without a timeout also waits until both async readers reach end of
                // stream, so the output is complete.
                process.WaitForExit();
                return (process.ExitCode, output.ToString());
            }
        }

        private static void EndSession(int sessionId)
        {
            var ps = Process.Start(new ProcessStartInfo("ps", "-eo pid=,sid=") { UseShellExecute = false, RedirectStandardOutput = true });
            // The "=" after each column drops the header. Blank or malformed lines don't split
            // into two fields and are skipped.
            var pids = ps.StandardOutput.ReadToEnd().Split('\n')
                .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length == 2 && p[1] == sessionId.ToString())
                .Select(p => p[0]).ToArray();
            ps.WaitForExit();
            // An empty session leaves nothing to kill.
            if (pids.Length > 0)
            {
                Process.Start("kill", "-9 " + string.Join(" ", pids)).WaitForExit();
            }
        }
    }
}

/*
 * Provides a temporary working folder per use: TestData for workbooks, site for pages and a copy
 * of extent-config.xml. A background thread serves the site files through an HttpListener on a
 * free loopback port. Run starts the program in this folder, either the build itself or the copy
 * made by UseBrowsers. RunFiles, LastRun and LastReport read what the program wrote under TestRuns
 * and Reports, picking the newest file by last write time. Dispose closes the listener, which ends
 * Serve, and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// A working folder as a user lays it out (TestData, extent-config.xml), with pages served on 127.0.0.1
    /// </summary>
    public sealed class SuiteFolder : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        /// <summary>
        /// UseBrowsers points this at the copy in bin.
        /// </summary>
        private string m_exe = ProgramRunner.Exe;

        public SuiteFolder()
        {
            Folder = Path.Combine(Path.GetTempPath(), "selrorix-run-" + Guid.NewGuid().ToString("N"));
            // Creating Site also creates Folder.
            Directory.CreateDirectory(Site);
            File.Copy(Path.Combine(ProgramRunner.BuildFolder, "extent-config.xml"), Path.Combine(Folder, "extent-config.xml"));

            // Port 0 lets the OS pick a free port; the probe is stopped so that HttpListener can
            // bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Folder { get; }

        public string Data => Path.Combine(Folder, "TestData");

        public string Site => Path.Combine(Folder, "site");

        public string Url { get; }

        public (int ExitCode, string Output) Run(params string[] args) => ProgramRunner.Start(m_exe, Folder, args);

        /// <summary>Runs a copy of the program whose settings list these browsers</summary>
        public void UseBrowsers(string browsers)
        {
            var bin = Path.Combine(Folder, "bin");
            Directory.CreateDirectory(bin);
            foreach (var file in Directory.GetFiles(ProgramRunner.BuildFolder))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            }
            m_exe = Path.Combine(bin, Path.GetFileName(ProgramRunner.Exe));
            // Only the exact text key="Browsers" value="Chrome" is replaced; any other form of
            // that setting stays as it is.
            File.WriteAllText(m_exe + ".config", File.ReadAllText(m_exe + ".config").Replace("key=\"Browsers\" value=\"Chrome\"", $"key=\"Browsers\" value=\"{browsers}\""));
        }

        /// <summary>Run files of a suite, oldest first</summary>
        public string[] RunFiles(string suite, string browser = "Chrome") =>
            Directory.GetFiles(Path.Combine(Folder, "TestRuns", suite, browser), "*.json").OrderBy(File.GetLastWriteTimeUtc).ToArray();

        /// <summary>
        /// Last throws when the folder holds no run file.
        /// </summary>
        public JObject LastRun(string suite, string browser = "Chrome") => JObject.Parse(File.ReadAllText(RunFiles(suite, browser).Last()));

        /// <summary>
        /// Reports are read only from the Chrome folder.
        /// </summary>
        public string LastReport(string suite) =>
            File.ReadAllText(Directory.GetFiles(Path.Combine(Folder, "Reports", suite, "Chrome"), "*.html").OrderBy(File.GetLastWriteTimeUtc).Last());

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    // Maps the URL path onto Site; a missing file gets a 404 page titled 'Not
                    // found'.
                    var path = Path.Combine(Site, context.Request.Url.AbsolutePath.TrimStart('/'));
                    var found = File.Exists(path);
                    var body = found ? File.ReadAllBytes(path) : System.Text.Encoding.UTF8.GetBytes("<html><head><title>Not found</title></head><body>Not found</body></html>");
                    context.Response.StatusCode = found ? 200 : 404;
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // the browser went away while it was served
                }
            }
        }

        public void Dispose()
        {
            // Closing makes GetContext throw, which returns from Serve.
            m_listener.Close();
            Directory.Delete(Folder, true);
        }
    }

    internal static class RunFileExtensions
    {
        /// <summary>
        /// Single throws when the id is absent or repeated.
        /// </summary>
        public static JObject Case(this JObject run, string id) => (JObject)run["TestCaseRuns"].Single(c => (string)c["Id"] == id);

        public static JObject Step(this JObject testCase, string id) => (JObject)testCase["TestStepRuns"].Single(s => (string)s["Id"] == id);

        /// <summary>Success is left out of the file when false</summary>
        public static bool Succeeded(this JObject run) => (bool?)run["Success"] == true;
    }
}

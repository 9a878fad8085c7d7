/*
 * Exposes the run's settings from the appSettings section. Each property reads, on every access,
 * the key that equals its own name, and nothing is cached here.
 */
using System;
using System.Configuration;
using SelroRix.Automation.Framework.Services;

namespace SelroRix.Automation.Common.Services
{
    /// <summary>
    /// Settings of the run, read from the appSettings of the configuration file
    /// </summary>
    public sealed class ConfigurationService : ServiceBase
    {
        public ConfigurationService(IServiceProvider provider) : base(provider) { }

        public string Browsers => Get(nameof(Browsers));

        public string ApplicationUrl => Get(nameof(ApplicationUrl));

        public string TestEnvironment => Get(nameof(TestEnvironment));

        public string SprintName => Get(nameof(SprintName));

        /// <summary>Folder of the workbooks</summary>
        public string ConnectionParameter => Get(nameof(ConnectionParameter));

        public string ReportsFolder => Get(nameof(ReportsFolder));

        public string TestRunsFolder => Get(nameof(TestRunsFolder));

        /// <summary>
        /// int.Parse throws when the key is absent (null) or the text is not a plain integer. For
        /// example, "30" gives 30 and "30s" throws.
        /// </summary>
        public int WaitTimeInSeconds => int.Parse(Get(nameof(WaitTimeInSeconds)));

        public int ExecutionTimeout => int.Parse(Get(nameof(ExecutionTimeout)));

        /// <summary>
        /// AppSettings returns null for a key that is not present, so the string properties give
        /// null in that case.
        /// </summary>
        private static string Get(string name) => ConfigurationManager.AppSettings[name];
    }
}

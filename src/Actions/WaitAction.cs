/*
 * Blocks the current thread for the number of seconds given in the step data, and uses the
 * configured wait time when the data is missing, not numeric or zero.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;

namespace SelroRix.Automation.Framework.Actions
{    
    [ActionAttribute("waitfor", "wait", HelpText = "Waits for the specified period of time in seconds. e.g wait(10).If time is not specified, it uses the default timeout value from the configuration")]
    public sealed class WaitAction : SeleniumAction
    {
        public WaitAction(IServiceProvider provider)
            : base(provider)
        {

        }

        protected internal override bool RequiresPageObject => false;

        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            var seconds = 0;

            if (string.IsNullOrWhiteSpace(data) == false)
            {
                // When parsing fails, TryParse sets seconds to 0, so text like 'abc' falls through
                // to the configured default below.
                int.TryParse(data, out seconds);
            }

            var configService = this.GetService<ConfigurationService>();

            // With data '10' the step sleeps 10 seconds. With '0' or empty data it uses
            // WaitTimeInSeconds.
            seconds = seconds == 0 ? configService.WaitTimeInSeconds : seconds;

            Trace.WriteLine($"Waiting for {seconds} seconds timeout");

            // The step checks no browser condition and always waits the full period.
            Thread.Sleep(TimeSpan.FromSeconds(seconds));

            return new TestStepResult(actionStatus: LogStatus.Success);
        }       
    }
}

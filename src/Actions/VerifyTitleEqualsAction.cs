/*
 * Reads the browser title once, without waiting, and checks it against the step data with a test
 * chosen by the caller. The default test is a case-insensitive exact match, and subclasses pass
 * other tests to InternalExecute. A failed check throws instead of returning an unsuccessful
 * result.
 */
using System;
using System.Diagnostics;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;

namespace SelroRix.Automation.Framework.Actions
{
    [ActionAttribute("verifyTitleEquals", HelpText = "Verifies if the document/page title is equal to the data specified. e.g verifyTitleEquals(Sales)")]
    public class VerifyTitleEqualsAction : SeleniumAction, IResultAction
    {
        public VerifyTitleEqualsAction(IServiceProvider provider)
            : base(provider)
        {

        }

        protected internal override bool RequiresPageObject => false;

        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            return InternalExecute(item, data, title => title.Equals(data, StringComparison.OrdinalIgnoreCase));
        }      

        /// <summary>
        /// Blank data is rejected before any predicate runs, so predicates may call members on data
        /// without checking it for null.
        /// </summary>
        protected TestStepResult InternalExecute(ObjectRepositoryItem item, string data, Func<string, bool> predicateAction)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new ApplicationException($"Title is not setup for the page object '{item.Name}'");
            }

            // Predicates always receive the lowercased title, so they must compare it with
            // lowercased data or ignore case.
            var title = Driver.Title.ToLowerInvariant();
            Trace.WriteLine($"Current title is '{title}', Data:'{data}'");

            var result = predicateAction(title);

            if (!result)
            {
                throw new ApplicationException($"Page title validation failed. Title:'{title}', Expected:'{data}'");
            }

            // This line runs only when the predicate returned true.
            return new TestStepResult(actionStatus: LogStatus.Success,result: result);
        }

    }
}

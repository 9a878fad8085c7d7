/*
 * Checks that the current page title contains the step data, ignoring case, by giving a
 * containment test to the shared title check it inherits, which throws when the check fails.
 */
using System;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;

namespace SelroRix.Automation.Framework.Actions
{    
    [ActionAttribute("verifyTitleContains", HelpText = "Verifies if the document/page title contains the data specified. e.g verifyTitleContains(Sales)")]
    public sealed class VerifyTitleContainsAction : VerifyTitleEqualsAction
    {
        public VerifyTitleContainsAction(IServiceProvider provider)
            : base(provider)
        {

        }

        protected internal override bool RequiresPageObject => false;

        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            // InternalExecute lowercases the title and rejects blank data first, so the title
            // 'Sales Report' becomes 'sales report', 'Sales' becomes 'sales', and the check
            // passes.
            return InternalExecute(item, data, title => title.Contains(data.ToLowerInvariant()));
        }
    }
}

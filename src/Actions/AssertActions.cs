/*
 * Defines the assert family of test-step actions. Each is a sealed subclass of the matching verify
 * action that reuses its check and only turns on throwing. Most do this by overriding a boolean
 * property of the base, named ThrowError or ThrowOnFailure depending on the base. The regex
 * variant instead passes true as the third argument of VerifyMatches. The Action attribute gives
 * each class the keyword, plus any alias, by which a test step names it, along with its HelpText.
 * All constructors just forward the service provider to the base.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Framework.Utils;
using Newtonsoft.Json;
using OpenQA.Selenium;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Both 'assert' and 'assertEquals' select this action; the equality comparison itself is done
    /// in VerifyAction.
    /// </summary>
    [Action("assert", "assertEquals", HelpText = "Asserts if the element text is equal to the data specified. For e.g assert(Sales)")]
    public sealed class AssertEqualsAction : VerifyAction
    {
        public AssertEqualsAction(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// Setting this base flag to true is the whole difference from the verify action; how a
        /// mismatch is then raised is decided by VerifyAction.
        /// </summary>
        protected override bool ThrowError => true;
    }

    [Action("assertMatches", HelpText = "Asserts if the element text matches the regular expression specified. For e.g assertMatches([^0-9]+)")]
    public sealed class AssertMatchesAction : VerifyMatchesAction
    {
        public AssertMatchesAction(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// Rather than overriding a flag, this passes true as the third argument of the base's
        /// VerifyMatches, which is how this class opts into the same throwing as its siblings.
        /// </summary>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            return VerifyMatches(item, data, true);
        }
    }

    [Action("assertContains", HelpText = "Asserts if the element text contains the data specified. For e.g assertContains(Sales)")]
    public sealed class AssertContainsAction : VerifyContainsAction
    {
        public AssertContainsAction(IServiceProvider provider) : base(provider)
        {
        }

        protected override bool ThrowError => true;
    }

    [Action("assertState", HelpText = "Asserts if the element state is enabled/disabled. For e.g assertState(false)")]
    public sealed class AssertStateAction : VerifyStateAction
    {
        public AssertStateAction(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// The state, selection and visibility bases name their switch ThrowOnFailure rather than
        /// ThrowError; what setting it does is defined in those bases.
        /// </summary>
        protected override bool ThrowOnFailure => true;
    }

    [Action("assertSelection", HelpText = "Asserts if the element state is selected. For e.g assertSelection(true)")]
    public sealed class AssertSelectionAction : VerifySelectionAction
    {
        public AssertSelectionAction(IServiceProvider provider) : base(provider)
        {
        }

        protected override bool ThrowOnFailure => true;
    }

    [Action("assertVisibility", HelpText = "Asserts if the element is visible or hidden. For e.g assertSelection(true)")]
    public sealed class AssertVisibilityAction : VerifyVisibilityAction
    {
        public AssertVisibilityAction(IServiceProvider provider) : base(provider)
        {
        }

        protected override bool ThrowOnFailure => true;
    }

    /// <summary>
    /// Two keywords map here. The argument is an expression evaluated before comparison, as the
    /// date example in the help text shows, and that evaluation belongs to
    /// VerifyEqualsExpressionAction.
    /// </summary>
    [Action("assertEqualsUsingExpression", "assertEqualsWithExpression", HelpText = "Asserts if the element text matches with the evaluated value. For e.g assertEqualsUsingExpression(Today.AddMonths(12).ToString(\"dd-MMM-yyyy\"))")]
    public sealed class AssertEqualsExpressionAction : VerifyEqualsExpressionAction
    {
        public AssertEqualsExpressionAction(IServiceProvider provider) : base(provider)
        {
        }

        protected override bool ThrowError => true;
    }

    [Action("assertContainsUsingExpression", "assertContainsWithExpression", HelpText = "Asserts if the element text contains the evaluated value. For e.g assertContainsUsingExpression(Today.AddMonths(12).ToString(\"dd-MMM-yyyy\"))")]
    public sealed class AssertContainsExpressionAction : VerifyContainsExpressionAction
    {
        public AssertContainsExpressionAction(IServiceProvider provider) : base(provider)
        {
        }

        protected override bool ThrowError => true;
    }
}

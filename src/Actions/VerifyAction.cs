using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using OpenQA.Selenium;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Verifies if the element text matches the data specified
    /// </summary>
    [Action(name: "verify", alternateName: "verifyEquals", HelpText = "Verifies if the element text is equal to the data specified. For e.g verify(Sales)")]
    public class VerifyAction : SeleniumAction, IResultAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifyAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Indicates if the test execution should throw an error on verification failure
        /// </summary>
        protected virtual bool ThrowError => false;

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            // VerifyAction and VerifyContainsAction differ only in PerformComparison. Both share
            // this flow.
            return Verify(item, data);
        }

        /// <summary>
        /// Performs a comparison
        /// </summary>
        /// <param name="text"></param>
        /// <param name="expected"></param>
        /// <returns></returns>
        protected virtual bool PerformComparison(string text, string expected)
        {
            // Whole text is compared ignoring case. Null text is always a mismatch, and null
            // expected never matches non-null text.
            return text?.Equals(expected, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// Verifies the element against the data specified
        /// </summary>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        protected TestStepResult Verify(ObjectRepositoryItem item, string data)
        {
            // Non-blank text is the condition handed to ElementWaitAction. The trimmed text is
            // what gets compared, so surrounding whitespace on the page never causes a mismatch.
            var text = ElementWaitAction(item, (element) => !string.IsNullOrEmpty(element.Text?.Trim()), (element) => element.Text?.Trim());
            var result = PerformComparison(text, data);
            // ThrowError is false here. A subclass that returns true turns a mismatch into an
            // exception instead of a Fail result.
            if (!result && ThrowError)
            {
                throw new ApplicationException(string.Format("Assert on element '{0}' failed. Actual:'{1}',Expected:'{2}'", item.Name, text, data));
            }
            // The status is Fail only on a mismatch without throwing. actual holds the outcome and
            // actualData holds the text read. Text "Sales" against "sales" logs Info.
            return new TestStepResult(status: !result && !ThrowError ? LogStatus.Fail : LogStatus.Info, actual: result, expected: data, actualData: text);
        }
    }

    /// <summary>
    /// Verifies if the control text contains the string as specified
    /// </summary>
    [Action(name: "verifyContains", HelpText = "Verifies if the element text contains the data specified. For e.g verifyContains(Sales)")]
    public class VerifyContainsAction : VerifyAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifyContainsAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Performs a comparison
        /// </summary>
        /// <param name="text"></param>
        /// <param name="expected"></param>
        /// <returns></returns>
        protected override bool PerformComparison(string text, string expected)
        {
            // Expected must be non-null, because it is lowercased. "Total: 42" contains "total".
            return text?.ToLowerInvariant().Contains(expected.ToLowerInvariant()) ?? false;
        }
    }

    /// <summary>
    /// Verifies if the element text matches the evaluated value of data as expression
    /// </summary>
    [Action(name: "verifyEqualsUsingExpression", alternateName: "verifyEqualsWithExpression", HelpText = "Verifies if the element text matches with the evaluated value. For e.g verifyEqualsUsingExpression(Today.AddMonths(12).ToString(\"dd-MMM-yyyy\"))")]
    public class VerifyEqualsExpressionAction : VerifyAction, IExpressionAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifyEqualsExpressionAction(IServiceProvider provider) : base(provider) { }
    }

    /// <summary>
    /// Verifies if the control text contains the string as specified as expression
    /// </summary>
    [Action(name: "verifyContainsUsingExpression", alternateName: "verifyContainsWithExpression", HelpText = "Verifies if the element text contains the evaluated value. For e.g verifyContainsWithExpression(Today.AddMonths(12).ToString(\"dd-MMM-yyyy\")")]
    public class VerifyContainsExpressionAction : VerifyContainsAction, IExpressionAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifyContainsExpressionAction(IServiceProvider provider) : base(provider) { }
    }

    /// <summary>
    /// Verifies if the element state is enabled/disabled
    /// </summary>
    [Action(name: "verifyState",HelpText = "Verifies if the element state is enabled/disabled. For e.g verifyState(true)")]
    public class VerifyStateAction : SeleniumAction, IResultAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifyStateAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Verify intent indicated
        /// </summary>
        protected virtual string VerifyIntent => "state";

        /// <summary>
        /// Should throw error
        /// </summary>
        protected virtual bool ThrowOnFailure => false;

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            return Verify(item, data, (element) => element.Enabled);
        }

        /// <summary>
        /// Performs verification on the state of element
        /// </summary>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <param name="verifyCallback"></param>
        /// <returns></returns>
        protected TestStepResult Verify(ObjectRepositoryItem item, string data, Func<IWebElement, bool> verifyCallback)
        {
            // Blank data is rejected before the element is looked up.
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new ArgumentNullException("data");
            }
            // TryParse accepts "true" or "FALSE" in any case, with surrounding whitespace. "yes"
            // and "1" are rejected.
            if (!bool.TryParse(data, out bool state))
            {
                throw new ArgumentException("The value must be either true or false");
            }
            return ElementAction(item, (element) =>
            {
                var status = verifyCallback(element);
                LogStatus logStatus = LogStatus.Info;
                // The observed state is compared with the expected one, so verifyState(false) on a
                // disabled element passes.
                var comparisonResult = status == state;
                if (!comparisonResult)
                {
                    if (ThrowOnFailure)
                    {
                        // VerifyIntent names the checked property in the message, such as
                        // "selection" or "visibility".
                        throw new ApplicationException(string.Format("Validation of element '{0}' {1} for data '{2}' failed", item.Name, VerifyIntent, data));
                    }
                    else
                    {
                        logStatus = LogStatus.Fail;
                    }
                }
                // actualData carries the observed state as "True" or "False". actual carries
                // whether it matched.
                return new TestStepResult(status: logStatus, actual: comparisonResult, expected: data, actualData: status.ToString());
            });
        }
    }

    /// <summary>
    /// Verifys the status of element selection
    /// </summary>
    [Action(name: "verifySelection", HelpText = "Verifies if the element state is selected or not. For e.g verifySelection(true)")]
    public class VerifySelectionAction : VerifyStateAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifySelectionAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Override for verify intent 
        /// </summary>
        protected override string VerifyIntent => "selection";

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            // This reuses the state flow with Selected in place of Enabled.
            return Verify(item, data, element => element.Selected);
        }
    }

    /// <summary>
    /// Verifies the status of element visibility
    /// </summary>
    [Action(name: "verifyVisibility", HelpText= "Verifies if the element is visible or hidden. For e.g verifyVisibility(true)")]
    public class VerifyVisibilityAction : VerifyStateAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifyVisibilityAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Verify intent override
        /// </summary>
        protected override string VerifyIntent => "visibility";

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            // This reuses the state flow with Displayed in place of Enabled.
            return Verify(item, data, element => element.Displayed);
        }
    }

    /// <summary>
    /// Verifes if the control text matches with the regular expression supplied
    /// </summary>
    [Action(name: "verifyMatches", HelpText = "Verifies if the element text matches with the regular expression specified. For e.g verifyMatches([0-9]{9,})")]
    public class VerifyMatchesAction : SeleniumAction, IResultAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public VerifyMatchesAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            // throwError stays false, so a non-match logs Fail rather than stopping the run.
            return VerifyMatches(item, data);
        }

        /// <summary>
        /// Verifies if the value matches with regex
        /// </summary>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <param name="throwError"></param>
        /// <returns></returns>
        protected TestStepResult VerifyMatches(ObjectRepositoryItem item, string data = null, bool throwError = false)
        {
            // A null or empty pattern is rejected. A whitespace pattern passes and is used as
            // written.
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException("data");
            }
            return ElementAction(item, element =>
            {
                var text = element.Text?.Trim();
                var result = false;
                // Blank text counts as a non-match without running the regex, so even a pattern
                // like ^$ cannot pass on an empty element.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    // The match is unanchored and ignores case. [0-9]{9,} matches "Ref 123456789".
                    // An invalid pattern throws ArgumentException.
                    result = System.Text.RegularExpressions.Regex.Match(text, data, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
                }
                if (!result && throwError)
                {
                    throw new ApplicationException(string.Format("Verify on element '{0}' with text '{1}' failed for data '{2}'", item.Name, text, data));
                }
                return new TestStepResult(status: !result && !throwError ? LogStatus.Fail : LogStatus.Info, actual: result, expected: data, actualData: element.Text?.Trim());
            });
        }
    }
}

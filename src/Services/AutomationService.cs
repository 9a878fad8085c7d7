/*
 * Turns step keywords such as "Click(Submit)" into action objects. CreateAction splits a keyword
 * into a name and a bracketed parameter, resolves the name through the AutomationContainer
 * service, and then lets the subclass attach its driver through InitializeAction.
 * IsPossibleTemplate treats any keyword whose name is not a registered action as a possible
 * template reference.
 */
using SelroRix.Automation.Common;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Action = SelroRix.Automation.Common.Action;

namespace SelroRix.Automation.Framework.Services
{
    public abstract class AutomationService : ServiceBase, IDisposable
    {
        /// <summary>
        /// The keyword group takes the text before the first '(', and the greedy value group runs
        /// to the last ')' that closes it, so "Type(a(b))" gives "Type" and "a(b)". Empty brackets
        /// such as "Click()" do not match at all.
        /// </summary>
        private static readonly Regex m_rx = new Regex(@"(?<keyword>[^\(]+)(\((?<value>(?<=\()*.+(?=\)))\))",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.ExplicitCapture);

        public AutomationService(IServiceProvider provider) : base(provider) { }

        internal object Driver { get; set; }

        protected abstract void InitializeAction(Action action);

        protected abstract Type ActionType { get; }

        internal (Action Action, string Parameter) CreateAction(string keyword)
        {
            // Empty or whitespace-only keywords also throw ArgumentNullException, not only null
            // ones.
            if(string.IsNullOrWhiteSpace(keyword))
            {
                throw new ArgumentNullException(nameof(keyword));
            }
            (var actionKeyword, var parameter) = this.SplitKeyword(keyword);
            var action = this.GetService<AutomationContainer>().CreateAction<SeleniumAction>(actionKeyword);
            this.InitializeAction(action);
            return (action, parameter);
        }

        internal bool IsPossibleTemplate(string keyword)
        {
            // Without a '(' the keyword is just lowercased; otherwise only its name part is used
            // for the lookup.
            var actionKeyword = !keyword.Contains("(") ? keyword.ToLowerInvariant() : this.SplitKeyword(keyword).Keyword;
            return !this.GetService<AutomationContainer>().ActionKeywords.ContainsKey(actionKeyword);
        }

        private (string Keyword, string Value) SplitKeyword(string keyword)
        {
            var match = m_rx.Match(keyword);
            string val = null;
            if (match.Success)
            {
                // Groups are matched by name because ExplicitCapture leaves only the named groups
                // and group "0". Both parts are trimmed, so "Click ( Submit )" gives "Click" and
                // "Submit".
                foreach (Group grp in match.Groups)
                {
                    if (grp.Success)
                    {
                        if (grp.Name == "keyword")
                        {
                            keyword = grp.Value.Trim();
                        }
                        else if (grp.Name == "value")
                        {
                            val = grp.Value.Trim();
                        }
                    }
                }
            }
            // Without a match, the keyword comes back as given and the value is null.
            return (keyword, val);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

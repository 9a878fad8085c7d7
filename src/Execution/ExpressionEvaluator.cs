using System;
using System.Text.RegularExpressions;
using Flee.PublicTypes;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Common;

namespace SelroRix.Automation.Framework.Execution
{
    /// <summary>
    /// Allows data to be defined and used in parameterized manner
    /// where values of the variables are resolved in the format defined
    /// $generator-name$ to generate a value with the data generator registered as 'generator-name'
    /// %prefix1.prefix2.name% to resolve a variable by name 'prefix1.prefix2.name'. The variable should be defined either in current test case or in the test suite
    /// </summary>
    internal sealed class ExpressionEvaluator
    {
        /// <summary>
        /// IgnorePatternWhitespace drops the spaces around the alternation. Whitespace right after
        /// the opening sign is not captured, trailing whitespace is. For example "$ name$" captures
        /// "name", "%TC1.User%" captures "TC1.User", and "$$$" captures a single "$".
        /// </summary>
        private static readonly Regex m_rx = new Regex(@"\$\s*(?<dollar_text>(\$)|[^$]+)\$ | \%\s*(?<evaluated_text>(\%)|[^%]+)\%",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

        private TestSuiteRun m_moduleRun = null;
        private TestCaseRun m_tcRun = null;
        private IServiceProvider m_provider;
        private const string DOLLAR_MATCH = "dollar_text";
        private const string EXPRESSION_MATCH = "evaluated_text";

        /// <summary>
        /// Only provider is checked. Lookups read the test case results first and fall back to the
        /// suite results.
        /// </summary>
        public ExpressionEvaluator(IServiceProvider provider, TestSuiteRun moduleRun, TestCaseRun tcRun)
        {
            if(provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            m_provider = provider;
            m_tcRun = tcRun;
            m_moduleRun = moduleRun;
        }

        /// <summary>
        /// Evaluate the input text first for dynamic data and then expression
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string Evaluate(string text)
        {
            var evaluated = m_rx.Replace(text, new MatchEvaluator(OnMatchEvaluate));
            return evaluated;
        }

        /// <summary>
        /// Set once any $generator$ placeholder is resolved and never reset by this class.
        /// </summary>
        internal bool DynamicValue { get; private set; }

        /// <summary>
        /// Check if a given input is a match of raw or variable/parameter value
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        internal static bool IsMatch(string input)
        {
            return m_rx.IsMatch(input);
        }

        /// <summary>
        /// Resolve input expression that matched
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        private string OnMatchEvaluate(Match match)
        {
            string value = match.Value;
            Group group = null;

            // A $ match is replaced by the output of the generator named by the captured text, run
            // against the suite run.
            if ((group = match.Groups[DOLLAR_MATCH]).Success)
            {
                value = group.Value;
                // resolve data
                value = m_provider.GetService<AutomationContainer>().CreateDataGenerator(value).Execute(m_moduleRun, value);
                DynamicValue = true;
            }
            else if ((group = match.Groups[EXPRESSION_MATCH]).Success)
            {
                // use expression evaluator
                value = group.Value;
                // A % match is replaced by the case result with that name, else the suite result;
                // if neither holds it the replacement is null.
                if (!m_tcRun.AllResults.TryGetValue(value, out string evaluated))
                {
                    m_moduleRun.AllResults.TryGetValue(value, out evaluated);
                }

                value = evaluated;
            }

            return value;
        }

        /// <summary>
        /// Custom expression execution
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public bool EvaluateExpression(string condition)
        {
            return EvaluateExpression<bool>(condition);
        }

        /// <summary>
        /// Custom expression execution with resolvable result type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <returns></returns>
        public T EvaluateExpression<T>(string condition)
        {
            // A new context per call, so imports and handlers never carry over between conditions.
            var context = new ExpressionContext();
            var imports = context.Imports;
            var variables = context.Variables;

            try
            {
                // enable types necessary
                imports.AddType(typeof(Math));
                imports.AddType(typeof(Convert), "Convert");
                imports.AddType(typeof(DateTime));
                imports.AddType(typeof(string));
                imports.AddType(typeof(StringComparison));

                // Resolve variable by name specified to the respective result values
                variables.ResolveVariableType += Variables_ResolveVariableType;
                variables.ResolveVariableValue += Variables_ResolveVariableValue;

                // Names not imported are resolved through the variable events, valued from the
                // case results, else the suite results.
                return context.CompileGeneric<T>(condition).Evaluate();
            }
            finally
            {
                // Detached even when compilation or evaluation throws.
                variables.ResolveVariableType -= Variables_ResolveVariableType;
                variables.ResolveVariableValue -= Variables_ResolveVariableValue;
            }
        }

        /// <summary>
        /// Resolve test result var name to its value, search test case results, if not found search suite results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Variables_ResolveVariableValue(object sender, ResolveVariableValueEventArgs e)
        {
            var key = e.VariableName;

            if (!m_tcRun.AllResults.TryGetValue(key, out string result))
            {
                this.m_moduleRun.AllResults.TryGetValue(key, out result); 
            }
            // return the resultto expression engine
            e.VariableValue = result;
        }

        /// <summary>
        /// Force result to be of string type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Variables_ResolveVariableType(object sender, ResolveVariableTypeEventArgs e)
        {
            // Every variable is a string, so numeric use needs an explicit conversion such as
            // Convert.ToInt32.
            e.VariableType = typeof(string);
        }
    }
}

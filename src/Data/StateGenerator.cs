/*
 * Supplies generated test data for the "state" generator key. Each call returns a random US state
 * name from the Faker library and ignores both the suite run and the input text.
 */
using System;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;

namespace SelroRix.Automation.Framework.Data
{
    /// <summary>
    /// This generator returns a random US state
    /// </summary>
    [DataGenerator("state", HelpText = "Generates a random US state name")]
    public sealed class StateGenerator : DataGenerator
    {
        public StateGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.UsState();
        }
    }
}

/*
 * Supplies generated test data for the "country" generator key. Each call returns a random country
 * name from the Faker library and ignores both the suite run and the input text.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using System;

namespace SelroRix.Automation.Framework.Data
{
    /// <summary>
    /// This generator returns a random country name
    /// </summary>
    [DataGenerator("country", HelpText = "Generates a random country name")]
    public sealed class CountryGenerator : DataGenerator
    {
        public CountryGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.Country();
        }
    }
}

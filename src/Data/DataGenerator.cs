/*
 * Base type for data generators: subclasses turn a suite run and an optional input into a
 * generated string through Execute, and the constructor keeps the service provider.
 */
using SelroRix.Automation.Framework.Models;
using System;

namespace SelroRix.Automation.Framework.Data
{
    public abstract class DataGenerator
    {
        private readonly IServiceProvider m_provider;

        protected DataGenerator(IServiceProvider provider)
        {
            m_provider = provider;
        }

        public abstract string Execute(TestSuiteRun run, string input);
    }
}

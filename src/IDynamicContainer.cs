/*
 * Declares a disposable service provider that also creates data generators by keyword, runners and
 * loaders by type, and named child scopes.
 */
using System;
using SelroRix.Automation.Framework.Data;
using SelroRix.Automation.Framework.DataSource.Loaders;

namespace SelroRix.Automation.Framework
{
    internal interface IDynamicContainer : IServiceProvider, IDisposable
    {
        DataGenerator CreateDataGenerator(string keyword);

        T CreateRunner<T>();

        ExcelDataLoader GetLoader<T>();

        IDynamicContainer CreateScope(string scope);
    }
}

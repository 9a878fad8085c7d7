/*
 * Base for database-style data sources that route each query through a per-model loader obtained
 * from AutomationContainer. The constructor reads ConfigurationService.ConnectionParameter once,
 * for derived sources to pass on to loaders. ReadMany and ReadSingle open a connection through
 * CreateConnection, hand it to the loader for T to run the query, and dispose it when the call
 * returns. The loader, not this class, decides how the connection is built and how rows map to T.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Services;
using SelroRix.Automation.Framework.Services;
using SelroRix.Automation.Framework.Utils;
using Dapper;

namespace SelroRix.Automation.Framework.DataSource
{
    /// <summary>
    /// Implements common querying functionalities by derived data sources (Excel, SQL Server).
    /// </summary>
    [SuppressMessage("Naming", "CA1716:Identifiers should not match keywords", Justification = "Intentional since these objects are getting specialized in derived types.")]
    internal abstract class DbDataSource : Services.DataSource
    {
        protected readonly string m_connParam;

        protected DbDataSource(IServiceProvider provider) : base(provider)
        {
            ConfigurationService config = GetService<ConfigurationService>();
            m_connParam = config.ConnectionParameter;
        }

        protected IEnumerable<T> ReadMany<T>(string qry, string connString = null, string dataSource = null, object param = null)
            where T : AbstractTestModel, new()
        {
            using (DbConnection conn = CreateConnection<T>(connString, dataSource))
            {
                // The IServiceProvider service is cast to AutomationContainer to reach GetLoader.
                // The connection is disposed as soon as the loader returns, so the returned
                // sequence must not still need it.
                return ((AutomationContainer)GetService<IServiceProvider>()).GetLoader<T>().ReadMany<T>(conn, qry, connString, param);
            }
        }

        protected T ReadSingle<T>(string qry, string connString = null, string dataSource = null, object param = null)
        where T : AbstractTestModel, new()
        {
            using (DbConnection conn = CreateConnection<T>(connString, dataSource))
            {
                return ((AutomationContainer)GetService<IServiceProvider>()).GetLoader<T>().ReadSingle<T>(conn, qry, connString, param);
            }
        }

        /// <summary>
        /// Virtual so a derived source can build its own connection; by default the loader for T
        /// creates it.
        /// </summary>
        protected virtual DbConnection CreateConnection<T>(string connString = null, string dataSource = null)
        {
            return ((AutomationContainer)GetService<IServiceProvider>()).GetLoader<T>().CreateConnection<T>(connString, dataSource);
        }
    }
}

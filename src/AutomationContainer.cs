/*
 * Builds a DryIoc container that holds the framework's services, keyword actions, data generators,
 * data loaders and test runners, and serves them through IServiceProvider. The public constructor
 * creates the root container and fills it once in Initialize. CreateScope opens a named child
 * scope over the root. The scope registers itself, so it gets its own scoped services while
 * sharing the root's singletons and keyword tables. Keyword lookups lowercase the keyword and use
 * it as the service key. Disposing the root also disposes the report service; disposing a scope
 * releases only that scope.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;
using SelroRix.Automation.Framework.Data;
using SelroRix.Automation.Framework.DataSource;
using SelroRix.Automation.Framework.DataSource.Loaders;
using SelroRix.Automation.Framework.Execution;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Selenium;
using SelroRix.Automation.Framework.Services;
using SelroRix.Automation.Framework.Utils;
using Dapper;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace SelroRix.Automation.Framework
{
    /// <summary>
    /// Application container for the automation framework
    /// </summary>
    internal sealed class AutomationContainer : IDynamicContainer, IServiceProvider, IDisposable
    {
        /// <summary>
        /// On the root this is a DryIoc Container; on a scope it is the scope context opened over
        /// the parent's container.
        /// </summary>
        private IResolverContext m_container;
        /// <summary>
        /// Null on the root; Dispose and the keyword properties use it to tell the root from a
        /// scope.
        /// </summary>
        private AutomationContainer m_parent;
        /// <summary>
        /// Maps a keyword to (alias, help text, is-alias flag) with case-insensitive keys. It is
        /// filled only on the root, so scopes read the parent's table through ActionKeywords.
        /// </summary>
        private Dictionary<string, (string, string, bool)> m_actionKeywords;
        /// <summary>
        /// Same shape as the action table, but for data generator keywords.
        /// </summary>
        private Dictionary<string, (string, string, bool)> m_availableDataGenerators;

        /// <summary>
        /// Initializes a container for this scope
        /// </summary>
        public AutomationContainer()
        {
            m_container = new Container();
            Initialize();
        }


        /// <summary>
        /// Initializes a new container using the specified scope
        /// and parent container
        /// </summary>
        /// <param name="scope">Scope identifier</param>
        /// <param name="parent">Parent container</param>
        private AutomationContainer(string scope, AutomationContainer parent)
        {
            m_parent = parent;
            
            // The scope takes the given name, such as a browser name, and anything registered with
            // scoped reuse gets one instance per such scope.
            m_container = (m_parent.m_container as Container).OpenScope(scope);
            
            // Registering the scope here means anything resolved inside it that asks for
            // AutomationContainer or IServiceProvider receives the scope, not the root.
            m_container.UseInstance<AutomationContainer>(this);
            m_container.UseInstance<IServiceProvider>(this);
        }

        /// <summary>
        /// Initializes the registrations of this container
        /// </summary>
        private void Initialize()
        {
            // register container
            m_container.UseInstance<IServiceProvider>(this, true);
            // The true argument is DryIoc's preventDisposal flag, so disposing the container does
            // not dispose these shared instances; the report service is instead disposed
            // explicitly in Dispose.
            m_container.UseInstance(this, true);
            // register global configuration
            m_container.UseInstance(new ConfigurationService(this), true);

            var registrator = m_container as IRegistrator;
            // AutomationService requests resolve to SeleniumAutomationService, one instance per
            // current scope, built with whichever constructor has all its arguments resolvable.
            registrator.Register(typeof(AutomationService),
                    typeof(SeleniumAutomationService),
                    reuse: Reuse.InCurrentScope,
                    made: FactoryMethod.ConstructorWithResolvableArguments);

            // Only exported, non-abstract types of this assembly are scanned for data model
            // attributes.
            var types = Assembly.GetExecutingAssembly()
                .GetExportedTypes()
                .Where(t => t.IsAbstract == false)
                .ToArray();

            // register attribute dependencies
            InitAttributes(types);
            
            // These services are created once here, each given the root container, and shared by
            // every scope.
            m_container.UseInstance<Services.DataSource>(new ExcelDataSource(this), true);
            m_container.UseInstance<ObjectRepositoryService>(new ObjectRepositoryService(this), true);
            m_container.UseInstance<JavaScriptRepositoryService>(new JavaScriptRepositoryService(this), true);

            m_container.UseInstance<ReportService>(new Reports.ExtentReportService(this), true);

            m_actionKeywords = new Dictionary<string, (string, string, bool)>(StringComparer.OrdinalIgnoreCase);
            m_availableDataGenerators = new Dictionary<string, (string, string, bool)>(StringComparer.OrdinalIgnoreCase);

            // register selenium types
            ConfigUtils.RegisterTypes<ActionAttribute>(registrator, typeof(SeleniumAction),
                (actionKeyword, attrib, alias) =>
                {
                    // If the callback marks the keyword as primary (alias false), the entry keeps
                    // the attribute's Alias. An alias entry stores null and true instead, so a
                    // listing can skip it. For example, keyword Click with alias Press gives Click
                    // → ("Press", help, false) and Press → (null, help, true).
                    m_actionKeywords[actionKeyword] = (alias == false ? attrib.Alias : null, attrib.HelpText, alias);
                });

            // load all data generators
            ConfigUtils.RegisterTypes<DataGeneratorAttribute>(registrator, typeof(DataGenerator),
               (keyword, attrib, alias) =>
               {
                   m_availableDataGenerators[keyword] = (alias == false ? attrib.Alias : null, attrib.HelpText, alias);
               });

            this.RegisterRunners();
        }

        /// <summary>
        /// Returns a scoped instance of the container
        /// </summary>
        /// <param name="scope">Scope identifier</param>
        /// <returns></returns>
        public IDynamicContainer CreateScope(string scope)
        {
            return new AutomationContainer(scope, this);
        }

        /// <summary>
        /// Registers the suite, case and step runners with the default reuse. Each CreateRunner
        /// call therefore builds a fresh runner whose constructor arguments come from the container
        /// or scope doing the resolving.
        /// </summary>
        private void RegisterRunners()
        {
            // other types
            Type[] executionRunners = { typeof(TestSuiteRunner), typeof(TestCaseRunner), typeof(TestStepRunner) };
            var registrator = (m_container as IRegistrator);
            foreach (var type in executionRunners)
            {
                registrator.Register(type, made: FactoryMethod.ConstructorWithResolvableArguments);
            }
        }

        /// <summary>
        /// Helper to initialize attribute related dependency
        /// </summary>
        /// <param name="allTypes"></param>
        private void InitAttributes(Type[] allTypes)
        {
            
            var registrator = (m_container as IRegistrator);
            // initialize DataSource related classes
            foreach (var type in allTypes.Where(t => typeof(AbstractTestModel).IsAssignableFrom(t)))
            {

                // Pairs each property carrying DataMemberAttribute with that attribute; types
                // without such properties keep Dapper's default name mapping.
                var mappingInfo = type.GetProperties().Where(p => p.GetCustomAttribute<DataMemberAttribute>() != null)
                            .Select(p => (p, p.GetCustomAttribute<DataMemberAttribute>())).ToArray();
                if (mappingInfo != null && mappingInfo.Length > 0)
                {
                    // initialize custom class map for dapper
                    var mapping = mappingInfo.ToDictionary(p => p.Item2.Name, p1 => p1.p, StringComparer.OrdinalIgnoreCase);
                    SqlMapper.SetTypeMap(type, new CustomPropertyTypeMap(type, (t, name) =>
                    {
                        // An unmatched column leaves p null, and Dapper skips columns the type map
                        // maps to no member.
                        mapping.TryGetValue(name, out PropertyInfo p);
                        return p;
                    }));
                }

                // initialize custom data loaders
                var tableName = type.GetCustomAttribute<TableNameAttribute>();
                // TableNameAttribute sets LoaderType to ExcelDataLoader by default, so each model
                // with the attribute gets a loader unless LoaderType was set to null.
                if (tableName.LoaderType != null)
                {
                    // One loader singleton per model, keyed by the model's full type name;
                    // GetLoader<T> resolves with the same key.
                    registrator.Register(typeof(ExcelDataLoader), tableName.LoaderType, Reuse.Singleton, serviceKey: type.FullName);
                }
            }
        }

        /// <summary>
        /// Creates an instance of data generator for a given keyword
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public DataGenerator CreateDataGenerator(string keyword)
        {
            // Null and empty keywords are rejected before resolution.
            if (string.IsNullOrEmpty(keyword))
            {
                throw new ArgumentException(nameof(keyword));
            }
            // The keyword is lowercased to form the service key, so "Email" and "EMAIL" resolve
            // the same generator. DryIoc throws if no generator is registered under that key.
            return m_container.Resolve<DataGenerator>(keyword.ToLowerInvariant());
        }

        /// <summary>
        /// Creates an instance of the keyword action
        /// </summary>
        /// <typeparam name="TAction">Action class type</typeparam>
        /// <param name="keyword"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        internal TAction CreateAction<TAction>(string keyword)
        {
            // Unlike CreateDataGenerator, an empty keyword raises ArgumentNullException here, not
            // ArgumentException.
            if (string.IsNullOrEmpty(keyword))
            {
                throw new ArgumentNullException(nameof(keyword));
            }
            // Uses the same lowercasing rule as CreateDataGenerator; TAction names the service
            // type the action was registered under.
            return m_container.Resolve<TAction>(keyword.ToLowerInvariant());
        }

        /// <summary>
        /// Scopes leave their own table null and so fall back to the parent's; the root has no
        /// parent and returns its own table.
        /// </summary>
        internal Dictionary<string, (string, string, bool)> AvailableDataGenerators => m_availableDataGenerators ?? m_parent?.m_availableDataGenerators;

        internal Dictionary<string, (string, string, bool)> ActionKeywords => m_actionKeywords ?? m_parent?.m_actionKeywords;

        /// <summary>
        /// Resolves without a key, so T must be one of the runners from RegisterRunners or another
        /// type registered without a key.
        /// </summary>
        public T CreateRunner<T>()
        {
            return m_container.Resolve<T>();
        }

        public ExcelDataLoader GetLoader<T>()
        {
            return m_container.Resolve<ExcelDataLoader>(typeof(T).FullName);
        }

        /// <summary>
        /// DryIoc's Resolve throws for an unregistered type rather than returning null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return m_container.Resolve(serviceType);
        }

        public void Dispose()
        {
            // The null check together with the reset below makes repeated Dispose calls do
            // nothing.
            if (m_container != null)
            {
                // reports are owned by the root container
                if (m_parent == null)
                {
                    // Only the root disposes the report service, since it was registered with
                    // disposal prevented.
                    this.GetService<ReportService>().Dispose();
                }
                ((IDisposable)m_container).Dispose();
                m_container = null;
            }
        }
    }
}

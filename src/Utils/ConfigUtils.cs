/*
 * Reads assembly names from the "automation" configuration section and registers action types
 * found in them into a DryIoc container. RegisterTypes scans the executing assembly plus each
 * configured action assembly for concrete exported types assignable to a base type. It registers
 * each type under its attribute's keyword, and under its alias when one is set, both lowercased,
 * and reports each name through an optional callback.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Configuration;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace SelroRix.Automation.Framework.Utils
{
    internal static class ConfigUtils
    {
        internal static List<Assembly> GetAssembliesFromSection(Func<AutomationSection, AssemblyCollection> callback)
        {
            AutomationSection section = (AutomationSection)ConfigurationManager.GetSection("automation");
            // The executing assembly always comes first, so the list is never empty even when
            // nothing else loads.
            List<Assembly> assemblies = new List<Assembly> { Assembly.GetExecutingAssembly() };
            foreach (AssemblyConfiguration item in callback(section))
            {
                string assemblyName = item.FullyQualifiedName;
                if (!string.IsNullOrEmpty(assemblyName))
                {
                    try
                    {
                        // Any load failure is swallowed, so a misspelt or missing assembly is
                        // simply left out of the scan.
                        assemblies.Add(Assembly.Load(assemblyName));
                    }
                    catch { }
                }
            }
            return assemblies;
        }

        internal static void RegisterTypes<TAttribute>(IRegistrator container, Type baseType, Action<string, ActionAttribute, bool> callback = null) where TAttribute : ActionAttribute
        {
            List<Assembly> assemblies = ConfigUtils.GetAssembliesFromSection(section => section.Actions);
            foreach (Assembly assembly in assemblies)
            {
                // Only exported types are scanned, so non-public action classes are never
                // registered.
                Type[] types = assembly.GetExportedTypes().Where(t => !t.IsAbstract).Where(t => baseType.IsAssignableFrom(t)).ToArray();
                foreach (var type in types)
                {
                    var attr = type.GetCustomAttribute<TAttribute>();
                    // Keys are lowercased, so "Click" and "click" share one key, and constructor
                    // arguments must be resolvable from the container.
                    container.Register(baseType, type, made: FactoryMethod.ConstructorWithResolvableArguments, serviceKey: attr.Keyword.ToLowerInvariant());
                    // The callback's third argument is false for the keyword and true for the
                    // alias.
                    callback?.Invoke(attr.Keyword.ToLowerInvariant(), attr, false);
                    if (!string.IsNullOrWhiteSpace(attr.Alias))
                    {
                        container.Register(baseType, type, made: FactoryMethod.ConstructorWithResolvableArguments, serviceKey: attr.Alias.ToLowerInvariant());
                        callback?.Invoke(attr.Alias.ToLowerInvariant(), attr, true);
                    }
                }
            }
        }
    }
}

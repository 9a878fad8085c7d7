/*
 * Maps the 'automation' section of the configuration file to an 'actions' collection, each element
 * naming an assembly by its required 'fullyQualifiedName' attribute. While the section is read,
 * the framework builds each element through CreateNewElement and files it under the key that
 * GetElementKey returns.
 */
using System.Configuration;

namespace SelroRix.Automation.Common.Configuration
{
    /// <summary>
    /// The 'automation' configuration section: extra assemblies whose actions are registered
    /// </summary>
    public sealed class AutomationSection : ConfigurationSection
    {
        [ConfigurationProperty("actions")]
        public AssemblyCollection Actions => (AssemblyCollection)this["actions"];
    }

    [ConfigurationCollection(typeof(AssemblyConfiguration))]
    public sealed class AssemblyCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new AssemblyConfiguration();

        /// <summary>
        /// The element's full assembly name is its key, so two entries with the same name address
        /// the same element rather than two.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) => ((AssemblyConfiguration)element).FullyQualifiedName;
    }

    public sealed class AssemblyConfiguration : ConfigurationElement
    {
        [ConfigurationProperty("fullyQualifiedName", IsKey = true, IsRequired = true)]
        public string FullyQualifiedName => (string)this["fullyQualifiedName"];
    }
}

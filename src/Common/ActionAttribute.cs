using System;

namespace SelroRix.Automation.Common
{
    /// <summary>
    /// Names the keyword (and its alias) that an action is registered under
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string name, string alternateName = null)
        {
            Keyword = name;
            Alias = alternateName;
        }

        public string Keyword { get; }

        public string Alias { get; }

        public string HelpText { get; set; }
    }

    /// <summary>
    /// Names the keyword (and its alias) that a data generator is registered under
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DataGeneratorAttribute : ActionAttribute
    {
        public DataGeneratorAttribute(string name, string alternateName = null) : base(name, alternateName) { }
    }
}

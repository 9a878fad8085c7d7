namespace SelroRix.Automation.Common
{
    /// <summary>
    /// A script of the java script repository
    /// </summary>
    public sealed class JavaScriptItem
    {
        public JavaScriptItem(string name, string script)
        {
            Name = name;
            Script = script;
        }

        public string Name { get; }

        public string Script { get; }
    }
}

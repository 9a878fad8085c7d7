namespace SelroRix.Automation.Framework
{
    /// <summary>
    /// Defines the type of web browser to use for test.
    /// </summary>
    internal enum BrowserType
    {
        /// <summary>
        /// Members have no explicit values, so they count up from zero.
        /// </summary>
        Chrome,
        Firefox,
        Edge,
        IE,
        Safari,
        Opera
    }
}

namespace SelroRix.Automation.Common.Models
{
    /// <summary>
    /// An element of the object repository: its name, locator, kind of locator (xpath, id, css ...) and frame
    /// </summary>
    public sealed class ObjectRepositoryItem
    {
        public ObjectRepositoryItem(string name, string locator, string by, string frameId)
        {
            Name = name;
            ElementLocator = locator;
            LocatorType = by;
            FrameId = frameId;
        }

        public string Name { get; }

        public string ElementLocator { get; }

        public string LocatorType { get; }

        public string FrameId { get; }
    }
}

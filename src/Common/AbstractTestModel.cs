namespace SelroRix.Automation.Common
{
    /// <summary>
    /// Base class of all the test models read from the data source
    /// </summary>
    public abstract class AbstractTestModel
    {
        public abstract string Id { get; set; }
    }
}

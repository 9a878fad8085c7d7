namespace SelroRix.Automation.Common
{
    /// <summary>
    /// Status of a logged step
    /// </summary>
    public enum LogStatus
    {
        Info,
        Success,
        Fail,
        Failed,
        Skipped
    }
}

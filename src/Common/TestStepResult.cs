namespace SelroRix.Automation.Common
{
    /// <summary>
    /// Result of an action: its status, its value (driver, snapshot or result) and what was compared
    /// </summary>
    public sealed class TestStepResult
    {
        public TestStepResult() : this(LogStatus.Success, null, null, null) { }

        public TestStepResult(LogStatus status = LogStatus.Success, object actual = null, string expected = null, string actualData = null)
        {
            Status = status;
            Result = actual;
            ExpectedValue = expected;
            ActualValue = actualData;
        }

        public TestStepResult(LogStatus actionStatus, object result = null) : this(actionStatus, result, null, null) { }

        public LogStatus Status { get; set; }

        public object Result { get; set; }

        public string ExpectedValue { get; set; }

        public string ActualValue { get; set; }
    }
}

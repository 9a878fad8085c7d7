namespace SelroRix.Automation.Common
{
    /// <summary>Action whose result is recorded under the step's page object</summary>
    public interface IResultAction { }

    /// <summary>Action that takes its data from the test data</summary>
    public interface IInputAction { }

    /// <summary>Action whose result is the driver of the browser it opened</summary>
    public interface IInitializeAction { }

    /// <summary>Action whose result is a snapshot (base64)</summary>
    public interface ISnapshotAction { }

    /// <summary>Action whose data is an expression to evaluate</summary>
    public interface IExpressionAction { }
}

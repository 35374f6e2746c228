namespace SelbeLix.WAP.VConnect.DataContracts.Authoring
{
    /// <summary>
    /// A script to run (or generate) from the authoring page: its text, whether it is a simple
    /// script, the subscription it runs for and the operation it belongs to.
    /// </summary>
    public class ExecuteScriptInput
    {
        public string SubscriptionId { get; set; }
        public long OperationId { get; set; }
        public string ScriptText { get; set; }
        public bool IsSimpleScript { get; set; }
    }
}

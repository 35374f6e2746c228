namespace SelbeLix.WAP.VConnect.DataContracts.Policies
{
    /// <summary>
    /// What a connection policy's schedule runs.
    /// </summary>
    public enum PolicyType
    {
        None = 0,
        VMOperation = 1,
    }
}

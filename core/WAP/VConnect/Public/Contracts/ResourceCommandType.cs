namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Kind of a resource command: the script type it runs, or what it stands for in the portal.
    /// </summary>
    public enum ResourceCommandType
    {
        Unknown = 0,
        Script = 1,
        Process = 2,
        PowerShell = 3,
        DSC = 4,
        OperationTemplate = 5,
        Console = 6,
        Container = 7,
        MiscellaneousOperations = 8,
    }
}

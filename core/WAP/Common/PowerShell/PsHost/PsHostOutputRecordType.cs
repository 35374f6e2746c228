namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
    /// <summary>
    /// Kind of output record captured from the host, one per PowerShell stream plus plain writes
    /// and custom messages.
    /// </summary>
    public enum PsHostOutputRecordType
    {
        // A standard host application output.
        Write = 0,
        // An error stream message.
        Error = 1,
        // A warning stream messsage.
        Warning = 2,
        // A debug message.
        Debug = 3,
        // An output message.
        OutputData = 4,
        // A verbose message.
        Verbose = 5,
        // A custom message.
        Custom = 6,
    }
}

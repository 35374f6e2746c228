namespace SelbeLix.WAP.VConnect.Common.WebDeploy
{
    /// <summary>
    ///     Specifies the remote agent access protocol or deployment framework to use.
    /// </summary>
    public enum PublishSettingsRemoteAgent
    {
        /// <summary>
        ///     The Web Management Service remote agent access protocol.
        /// </summary>
        WMSvc,

        /// <summary>
        ///     The MSDeploy Service remote agent access protocol.
        /// </summary>
        MSDepSvc,

        /// <summary>
        ///     Dynamic Agent Injection of the MSDeploy Service agent.
        /// </summary>
        TempAgent,

        /// <summary>
        ///     Invalid.
        /// </summary>
        None
    }
}

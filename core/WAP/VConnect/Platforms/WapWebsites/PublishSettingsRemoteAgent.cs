/*
 * Lists remote agent options for publish settings, plus None.
 */
namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites
{
    public enum PublishSettingsRemoteAgent
    {
        WMSvc,
        MSDepSvc,
        TempAgent,
        None
    }
}

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    /// <summary>
    /// Body of the Commvault /Login answer: the session token sent with later calls and the
    /// signed-in user's GUID.
    /// </summary>
    public class CommvaultLoginResponse
    {
        public string Token { get; set; }

        public string UserGuid { get; set; }
    }
}

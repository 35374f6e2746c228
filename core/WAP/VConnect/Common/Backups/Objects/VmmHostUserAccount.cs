using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;

namespace SelbeLix.WAP.VConnect.Common.Backups.Objects
{
    /// <summary>
    /// User account of a VMM host
    /// </summary>
    public class VmmHostUserAccount
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }
    }
}

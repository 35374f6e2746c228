/*
 * Extends VMOperationInput with the IP address the caller selected; the parameterless constructor
 * sets nothing beyond the base defaults.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class DownloadRDPInput : VMOperationInput
    {
        public string SelectedIpAddress { get; set; }
        public DownloadRDPInput()
        {

        }
    }
}

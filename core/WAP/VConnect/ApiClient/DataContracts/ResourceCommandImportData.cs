/*
 * Carries a named set of file contents as bytes for a given connection id and type; FileContents
 * stays null unless a caller sets it.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class ResourceCommandImportData
    {
        public string Name { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public Dictionary<string, byte[]> FileContents { get; set; }
    }
}

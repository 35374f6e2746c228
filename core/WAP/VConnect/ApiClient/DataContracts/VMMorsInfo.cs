/*
 * Holds a list of VMMors strings together with a parent folder name and a parent resource pool
 * name.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VMMorsInfo
    {
        public List<String> VMMors { get; set; }
        public String ParentFolderName { get; set; }
        public String ParentResourcePoolName { get; set; }
    }
}

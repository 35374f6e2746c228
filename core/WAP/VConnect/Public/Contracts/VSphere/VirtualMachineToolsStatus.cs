/*
 * vSphere guest tools status; XmlSerializer emits member names as written, so their exact casing
 * matters.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.VSphere
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlType(Namespace = "urn:vim25")]
    public enum VirtualMachineToolsStatus
    {
        toolsNotInstalled = 0,

        toolsNotRunning = 1,

        toolsOld = 2,

        toolsOk = 3
    }
}

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Resource type names of the Azure resources vConnect manages.
    /// </summary>
    public static class AzureResourceNames
    {
        public const string VirtualMachine = "Microsoft.Compute/virtualMachines";
    }
}

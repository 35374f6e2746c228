/*
 * Serialized as an element named Error, with members in this order: code, message, extended code,
 * message template, parameters and nested inner errors. Unknown members are kept in ExtensionData.
 */
namespace SelbeLix.WAP.Billing.Common.WAPContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Name = "Error", Namespace = "http://schemas.microsoft.com/windowsazure")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Windows Azure Convention.")]
    public class ResourceProviderError : IExtensibleDataObject
    {
        /// <summary>
        /// Private setters let DataContractSerializer fill these members, while code outside the
        /// class can only read them. InnerErrors stays publicly settable.
        /// </summary>
        [DataMember(Order = 1)]
        public string Code { get; private set; }

        [DataMember(Order = 2)]
        public string Message { get; private set; }

        [DataMember(Order = 3)]
        public string ExtendedCode { get; private set; }

        [DataMember(Order = 4)]
        public string MessageTemplate { get; private set; }

        [DataMember(Order = 5)]
        public List<string> Parameters { get; private set; }

        [DataMember(Order = 6)]
        public List<ResourceProviderError> InnerErrors { get; set; }

        /// <see cref="IExtensibleDataObject"/>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}

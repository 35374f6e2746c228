/*
 * Defines add-on usage events: a list type holding AddOnEventRecord items, each a UsageEvent whose
 * Entity is an AddOnEventEntity. The entity carries an add-on ID, an instance ID and an
 * acquisition time. IExtensibleDataObject gives the list an ExtensionData slot for unknown
 * members.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace SelbeLix.WAP.Billing.Common.WAPContracts
{
    public class AddOnEventsList : List<AddOnEventRecord>, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// The data contract namespace fixes the record's serialized name. The SuppressMessage
    /// attributes affect only code analysis.
    /// </summary>
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Windows Azure Convention.")]
    public class AddOnEventRecord : UsageEvent<AddOnEventEntity>
    {
    }

    /// <summary>
    /// Has no DataContract attribute, so DataContractSerializer serializes all of its public
    /// properties. AcquisitionTime is kept as a string, not a DateTime.
    /// </summary>
    public class AddOnEventEntity
    {
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "add", Justification = "Compatibility with Service Management API")]
        [SuppressMessage("Microsoft.Naming.UsePascalCasingForEnumValues", "add-", Justification = "Compatibility with Service Management API.")]
        [SuppressMessage("DevDiv2.Ensure50XRenamedNamesAreNotUsed", "", Justification = "add is a keyword")]
        public string AddOnId { get; set; }

        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", Justification = "Guid doesn't have a ToLowerInvariant.")]
        public string AddOnInstanceId { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Compatibility with Service Management API.")]
        public string AcquisitionTime { get; set; }
    }
}

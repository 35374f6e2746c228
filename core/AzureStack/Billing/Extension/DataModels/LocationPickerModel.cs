/*
 * A model with a single name, registered for type metadata in the billing extension data model
 * namespace.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(LocationPickerModel), "BillingExtension.DataModels")]
    public sealed class LocationPickerModel
    {
        public string Name { get; set; }
    }
}

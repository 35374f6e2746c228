/*
 * Carries a country's id, code, name and states; States is a public field with no initializer, so
 * it is null until assigned.
 */
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(CountryOutModel), "BillingExtension.DataModels")]
    public sealed class CountryOutModel
    {
        public long Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public IList<StateOutModel> States;
    }


}

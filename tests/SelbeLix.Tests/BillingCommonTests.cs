/*
 * Checks two billing-common helpers that need no database: a settings group filled through a key
 * lookup, and a unit-multiplier formula evaluated against a usage record's resources. The
 * in-memory reader answers each lookup by joining category and name with a dot. Each test seeds
 * exactly the keys a group should read, plus decoys that must be ignored or rejected.
 */
using System.Collections.Generic;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using Xunit;

namespace SelbeLix.Tests
{
    // Billing common: settings groups read through a settings reader.
    public class BillingCommonTests
    {
        private class DictionaryReader : ISettingsReader
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            /// <summary>
            /// Returns null for any key that was not seeded, so a property with no key is left at
            /// its default, as the null FooterContent assert expects.
            /// </summary>
            public string Get(string settingsCategory, string name)
            {
                string value;
                return Values.TryGetValue(settingsCategory + "." + name, out value) ? value : null;
            }
        }

        [Fact]
        public void SettingsGroup_ReadsEachPropertyFromItsCategoryAndTypesIt()
        {
            var reader = new DictionaryReader();
            reader.Values["InvoicePdf.HeaderContent"] = "<b>Invoice</b>";
            reader.Values["InvoiceNotifier.InvoiceDueDate"] = "15";
            reader.Values["TaxRate.StandardTaxRate"] = "19.5";
            reader.Values["TaxRate.ApplyTax"] = "True";
            reader.Values["InvoicePdf.InvoiceDueDate"] = "3";   // another group's key: not used
            reader.Values["InvoiceNotifier.NotificationEmailDate"] = "soon";   // not a number: default stays

            // One group draws its properties from several categories, and each property is read
            // under its own category. So the decoy InvoicePdf.InvoiceDueDate loses to the
            // InvoiceNotifier value 15, and the unparsable "soon" leaves NotificationEmailDate at
            // 0.
            var settings = new InvoicePdfSettings(reader);

            Assert.Equal("<b>Invoice</b>", settings.HeaderContent);
            Assert.Equal(15, settings.InvoiceDueDate);
            Assert.Equal(19.5m, settings.StandardTaxRate);
            Assert.True(settings.ApplyTax);
            Assert.Equal(0, settings.NotificationEmailDate);
            Assert.Null(settings.FooterContent);
        }

        [Fact]
        public void UnitMultiplier_EvaluatesTheFormulaOnTheRecordsResources()
        {
            // The resource value uses a comma as decimal separator, and the assert below expects
            // it read as 2.5: 2.5 * 4 + 1 = 11.
            var record = new UsageRecord { Resources = new Dictionary<string, string> { { "disk-gb", "2,5" } } };

            var parsed = new UnitMultiplierCalculator().ParseUnitMultiplier("disk-gb * 4 + 1", null, null);

            Assert.False(parsed.IsConstantExpression);
            Assert.Equal(11.0, UnitMultiplierCalculator.ComputeUnitMultiplier(parsed, null, record));
            // A record with no resources still evaluates, and the expected 1.0 is what 0 * 4 + 1
            // gives, so a missing resource counts as zero.
            Assert.Equal(1.0, UnitMultiplierCalculator.ComputeUnitMultiplier(parsed, null, new UsageRecord()));
        }
    }
}

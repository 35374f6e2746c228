/*
 * Settings for CSV export: date formats for content and file names, decimal rounding, and quoting.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class DefaultCsvSettingsOut
    {
        public string DateFormatInCsv { get; set; }

        public int DecimalRoundOffInCsv { get; set; }

        public string DateFormatForCsvFileName { get; set; }

        public bool RemoveQuotesForDecimalsInCsv { get; set; }
    }
}

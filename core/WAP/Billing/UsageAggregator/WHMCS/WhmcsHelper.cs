/*
 * Keeps a WAP marker block inside a WHMCS client product's free-text notes, reads the product's
 * SubscriptionID custom field and decides whether a product carries a WAP plan field.
 * ConstructOurNotesPart builds the marker, and GetUpdatedNotes swaps it into existing notes or
 * appends it. Both use the same OurNotePartFormat, so changing that string changes how existing
 * markers are matched. The logging helpers report under the WhmcsSyncFromProcessor name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;

namespace SelbeLix.WAP.Billing.UsageAggregator.WHMCS
{
    public sealed class WhmcsHelper
    {
        /// <summary>
        /// {0} receives the tagged body; the surrounding text is what GetUpdatedNotes searches for.
        /// </summary>
        private static string OurNotePartFormat = "--- CREATED BY WAP BILLING DO NOT DELETE:{0} ---";

        public WhmcsHelper()
        {

        }

        private ClientProduct GetFirstValidProduct(IGrouping<string, ClientProduct> cpGrouped)
        {
            // A product with status exactly "Active" or "Suspended" wins, earliest registration
            // first; otherwise the earliest-registered product of any status is returned.
            var sortedByDate = cpGrouped.OrderBy(cp => cp.RegistrationDate);
            // Active product should match one of {"Active", "Suspended"}
            // if not, then take FirstOrDefault
            var activeProd = sortedByDate.FirstOrDefault(cp => cp.Status == "Active" || cp.Status == "Suspended");
            if (activeProd != null)
            {
                return activeProd;
            }
            return sortedByDate.FirstOrDefault();
        }

        public static string ConstructOurNotesPart(string subscriptionId, string subStatus, string timeStamp)
        {
            // The inner Format inserts the tag template into the marker, and the outer one fills
            // it. For example, ("abc", "Enabled", "T") gives "--- CREATED BY WAP BILLING DO NOT
            // DELETE:(WAPSubscriptionID:abc)(WAPSubscriptionIDStatus:Enabled)(WAPSubscriptionIDStatusTimestamp:T)
            // ---".
            return string.Format(
                  string.Format(OurNotePartFormat, "(WAPSubscriptionID:{0})(WAPSubscriptionIDStatus:{1})(WAPSubscriptionIDStatusTimestamp:{2})"),
                  subscriptionId, subStatus, timeStamp);
        }

        public static string GetUpdatedNotes(string oldNotes, string newNotePart)
        {
            // The marker text is not escaped, so its dots match any character. The lazy .*? stops
            // at the first closing " ---" on the same line, and Replace rewrites every such block.
            Regex ourNotesRegex = new Regex(string.Format(OurNotePartFormat, ".*?"));
            if (ourNotesRegex.IsMatch(oldNotes))
            {
                // replace "OUR NOTES"
                return ourNotesRegex.Replace(oldNotes, newNotePart);
            }

            // When no marker exists, the new part is appended on its own line, leaving the earlier
            // notes intact.
            return (oldNotes + Environment.NewLine + newNotePart + Environment.NewLine);
        }

        /// <summary>
        /// Groups by trimmed status, so "Active " and "Active" are counted together.
        /// </summary>
        public static void LogByStatus(string productId, IList<ClientProduct> clientProducts)
        {
            // get counts by status
            var recordsByStatus = clientProducts.GroupBy(cp => cp.Status.Trim());

            var sb = new StringBuilder();
            sb.AppendFormat("Sync From WHMCS Product Id: {0}. Total Client Products: {1}\n", productId, clientProducts.Count());
            foreach (IGrouping<string, ClientProduct> r in recordsByStatus)
            {
                sb.AppendFormat("{0}: {1}\n", r.Key, r.Count());
            }
            Log.WriteInfo(typeof(WhmcsSyncFromProcessor).Name, sb.ToString());
        }

        public static void LogProductEx(ClientProduct cp, Exception ex)
        {
            Log.WriteError(typeof(WhmcsSyncFromProcessor).Name, "WHMCSSyncFrom - Exception when processing product '{0}' (Id: {1}). State: {2}\nException:\n{3}", cp.Name, cp.Id, cp.Status, ex);
        }

        public static bool IsOurProduct(ClientProduct cp)
        {
            // A product with no custom fields is never treated as a WAP product.
            if (cp.CustomFields == null || cp.CustomFields.CustomField == null || cp.CustomFields.CustomField.Length == 0)
            {
                return false;
            }
            // The name comparison ignores case here, unlike the exact "SubscriptionID" match in
            // GetSubscriptionId.
            return cp.CustomFields.CustomField.FirstOrDefault(c => "Windows Azure Pack Plan".Equals(c.Name, StringComparison.CurrentCultureIgnoreCase)) != null;
        }

        public static string GetSubscriptionId(ClientProduct cp)
        {
            if (cp.CustomFields == null || cp.CustomFields.CustomField == null || cp.CustomFields.CustomField.Length == 0)
            {
                return null;
            }

            var subCustomField = cp.CustomFields.CustomField.FirstOrDefault(c => c.Name == "SubscriptionID");
            string subscriptionID = null;
            // An empty value is treated the same as a missing field, and null is returned.
            if (subCustomField == null || string.IsNullOrEmpty(subCustomField.Value))
            {
                return subscriptionID;
            }
            subscriptionID = subCustomField.Value.Trim();
            return subscriptionID;
        }

    }
}

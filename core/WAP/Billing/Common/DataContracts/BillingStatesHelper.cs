/*
 * Builds a lookup from country code to the states or provinces offered for billing addresses, with
 * the United States under "US" and Canada under "CA". GetBillingStates creates a fresh dictionary
 * and fresh StateOut lists on every call, so nothing is shared between callers. A caller can
 * change its copy without affecting later calls. Each StateOut pairs a two-letter code with a
 * display name.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System.Collections.Generic;

    public class BillingStatesHelper
    {
        /// <summary>
        /// Returns a new dictionary each time. Each list keeps exactly the order written below,
        /// since List keeps insertion order, so any sorting must be done by the caller.
        /// </summary>
        public static IDictionary<string, List<StateOut>> GetBillingStates()
        {
            Dictionary<string, List<StateOut>> statesByCountry = new Dictionary<string, List<StateOut>>();

            // The US entries include the District of Columbia and territories such as Guam and
            // Puerto Rico alongside the states, each keyed by its two-letter postal code.
            List<StateOut> usStates = new List<StateOut>
            {
                new StateOut("AL", "Alabama"),
                new StateOut("AK", "Alaska"),
                new StateOut("AS", "American Samoa"),
                new StateOut("AZ", "Arizona"),
                new StateOut("AR", "Arkansas"),
                new StateOut("CA", "California"),
                new StateOut("CO", "Colorado"),
                new StateOut("CT", "Connecticut"),
                new StateOut("DE", "Delaware"),
                new StateOut("DC", "District of Columbia"),
                new StateOut("FM", "Federated States of Micronesia"),
                new StateOut("FL", "Florida"),
                new StateOut("GA", "Georgia"),
                new StateOut("GU", "Guam"),
                new StateOut("HI", "Hawaii"),
                new StateOut("ID", "Idaho"),
                new StateOut("IL", "Illinois"),
                new StateOut("IN", "Indiana"),
                new StateOut("MT", "Montana"),
                new StateOut("NE", "Nebraska"),
                new StateOut("NV", "Nevada"),
                new StateOut("NH", "New Hampshire"),
                new StateOut("NJ", "New Jersey"),
                new StateOut("NM", "New Mexico"),
                new StateOut("NY", "New York"),
                new StateOut("NC", "North Carolina"),
                new StateOut("ND", "North Dakota"),
                new StateOut("MP", "Northern Mariana Islands"),
                new StateOut("OH", "Ohio"),
                new StateOut("OK", "Oklahoma"),
                new StateOut("OR", "Oregon"),
                new StateOut("PW", "Palau"),
                new StateOut("PA", "Pennsylvania"),
                new StateOut("PR", "Puerto Rico"),
                new StateOut("RI", "Rhode Island"),
                new StateOut("SC", "South Carolina"),
                new StateOut("IA", "Iowa"),
                new StateOut("KS", "Kansas"),
                new StateOut("KY", "Kentucky"),
                new StateOut("LA", "Louisiana"),
                new StateOut("ME", "Maine"),
                new StateOut("MH", "Marshall Islands"),
                new StateOut("MD", "Maryland"),
                new StateOut("MA", "Massachusetts"),
                new StateOut("MI", "Michigan"),
                new StateOut("MN", "Minnesota"),
                new StateOut("MS", "Mississippi"),
                new StateOut("MO", "Missouri"),
                new StateOut("SD", "South Dakota"),
                new StateOut("TN", "Tennessee"),
                new StateOut("TX", "Texas"),
                new StateOut("UT", "Utah"),
                new StateOut("VT", "Vermont"),
                new StateOut("VI", "Virgin Islands"),
                new StateOut("VA", "Virginia"),
                new StateOut("WA", "Washington"),
                new StateOut("WV", "West Virginia"),
                new StateOut("WI", "Wisconsin"),
                new StateOut("WY", "Wyoming")
            };

            // Canada's ten provinces and three territories, each keyed by its two-letter postal
            // code.
            List<StateOut> canadaProvinces = new List<StateOut>
            {
                new StateOut("AB", "Alberta"),
                new StateOut("BC", "British Columbia"),
                new StateOut("MB", "Manitoba"),
                new StateOut("NB", "New Brunswick"),
                new StateOut("NL", "Newfoundland and Labrador"),
                new StateOut("NT", "Northwest Territories"),
                new StateOut("NS", "Nova Scotia"),
                new StateOut("NU", "Nunavut"),
                new StateOut("ON", "Ontario"),
                new StateOut("PE", "Prince Edward Island"),
                new StateOut("QC", "Quebec"),
                new StateOut("SK", "Saskatchewan"),
                new StateOut("YT", "Yukon")
            };

            // The outer keys are country codes, not state codes: "CA" here means Canada, while
            // "CA" inside the US list means California. A state code only has meaning together
            // with its country key.
            statesByCountry.Add("US", usStates);
            // Dictionary.Add throws on a repeated key, so another country must be added under a
            // code not already used here.
            statesByCountry.Add("CA", canadaProvinces);
            return statesByCountry;
        }
    }
}

/*
 * Holds a setting as category, name and value, reachable through a Key that joins category and
 * name with a colon.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// Class to map with RPSetting json received from Retail Portal Sample
    /// </summary>
    public class RPSetting
    {
        const char Delimiter = ':';
        public string Category { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Key
        {
            get
            {
                // A null or empty Category gives Name alone; otherwise, e.g., Billing and Rate
                // give Billing:Rate.
                return string.IsNullOrEmpty(Category) ? Name : Category + Delimiter + Name;
            }
            set
            {
                // Null or empty input changes nothing. Tokens past the second are ignored, and a
                // single token sets only Name.
                if (string.IsNullOrEmpty(value))
                    return;

                var tokens = value.SplitX(Delimiter);
                if (tokens.Count > 1)
                {
                    Category = tokens[0];
                    Name = tokens[1];
                }
                else if (tokens.Count == 1)
                {
                    Name = tokens[0];
                }
            }
        }

        public RPSetting(string category, string name, string value)
        {
            Category = category;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Goes through Key, so a colon in the name splits it into category and name.
        /// </summary>
        public RPSetting(string name, string value)
        {
            Key = name;
            Value = value;
        }
    }
}

/*
 * Azure resource group record. Its read-only lower-case id, name and displayName return Id and
 * Name, and Type always returns a fixed string. Status falls back to "Registered" whenever it has
 * not been set or was set to null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure
{
    public class AzureResourceGroup
    {
        string _status;

        public string id
        {
            get { return Id; }
        }

        public string name
        {
            get { return Name; }
        }

        /// <summary>
        /// displayName also returns Name, so there is no separate display value to set.
        /// </summary>
        public string displayName
        {
            get { return Name; }
        }

        public string Type
        {
            get { return "AzureConnectResourceGroup"; }
        }

        public string SubscriptionId
        {
            get;
            set;
        }

        /// <summary>
        /// Subscription_Id is stored apart from SubscriptionId, and setting one does not change the
        /// other.
        /// </summary>
        public string Subscription_Id
        {
            get;
            set;
        }

        public string Status
        {
            get
            {
                // Assigning null to Status brings back the "Registered" default on the next read.
                return _status ?? "Registered";
            }
            set
            {
                _status = value;
            }
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Properties { get; set; }
        public IDictionary<string, string> Tags { get; set; }

        // What the group holds, and the Azure AD tenant of its subscription (TenantController.ResourceGroupsAndAzure).
        public int TotalNumberOfResources { get; set; }
        public int NumerOfVMs { get; set; }
        public List<string> LocationsInResources { get; set; }
        public string TenantId { get; set; }
    }
}

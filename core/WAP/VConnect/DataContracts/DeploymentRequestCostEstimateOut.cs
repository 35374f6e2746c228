/*
 * Works out the estimated cost of a deployment request from its cost entries, one per VM
 * definition. Each VmEstimateCostInfo sums its resource rates and multiplies by its own duration
 * and VM count. The request total adds up those results. The currency text and symbol come from
 * the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Cost estimate details for each deployment request
    /// </summary>
    public class DeploymentRequestCostEstimateOut
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ResourceGroupName { get; set; }
        
        public int Duration { get; set; } //Hours

        public List<VmEstimateCostInfo> VMDefCostInfo { get; set; }

        public Decimal TotalEstimateCost
        {
            get
            {
                // Sums every entry; with no entries the total is 0.
                return VMDefCostInfo.Sum(c => c.TotalEstimateCostForVms);
            }
        }

        public string CurrencySymbol
        {
            get
            {
                // Taken from the first entry only, and null when the list is empty. The currencies
                // of the other entries are not checked.
                return VMDefCostInfo.FirstOrDefault()?.CurrencySymbol;
            }
        }

        public string CurrencyText
        {
            get
            {
                return VMDefCostInfo.FirstOrDefault()?.CurrencyText;
            }
        }

        public DeploymentRequestCostEstimateOut()
        {
            VMDefCostInfo = new List<VmEstimateCostInfo>();
        }
    }

    public class VmEstimateCostInfo
    {
        public int ConnectionId { get; set; }
        public int VmTemplateId { get; set; }


        public string TemaplateName { get; set; }
        public string VmName { get; set; }
        public string HardDiskSize { get; set; }
        public string VmSize { get; set; }
        public int VmsCount { get; set; }
        public int Duration { get; set; } //Hours
        public Dictionary<string, decimal> Resources { get; set; }

        public decimal EstimateCostPerVm
        {
            get
            {
                // Adds up all resource rates and multiplies by this entry's Duration. Rates 0.05
                // and 0.01 over 10 hours give 0.60; no resources give 0.
                return Resources.Values.Sum() * Duration;
            }
        }

        public decimal TotalEstimateCostForVms
        {
            get
            {
                // The per-VM estimate times the VM count, so 0.60 for 3 VMs gives 1.80. A count of
                // 0 gives 0.
                return EstimateCostPerVm * VmsCount;
            }
        }

        public string CurrencySymbol
        {
            get;
            set;
        }

        public string CurrencyText
        {
            get;
            set;
        }

        public VmEstimateCostInfo()
        {
            Resources = new Dictionary<string, decimal>();
        }

    }

}

/*
 * Types that mirror nested quota settings for System Center clouds, actions and networks. All
 * quota values are kept as strings. SystemCenterQuotaSettings is the root. GetCloudQuota walks
 * Clouds, then Cloud, then Quota, and Stamp.GetActionQuota reads the network quota out of loosely
 * typed action entries. The classes with no access modifier are internal.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.SharedUtils;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    class SystemCenterQuotaSettings
    {
        public SystemCenterClouds Clouds { get; set; }
        public SystemCenterActions Actions { get; set; }
        public SystemCenterNetworks Networks { get; set; }
        public SystemCenterSingleNetwork SingleNetwork { get; set; }

        /// <summary>
        /// Clouds and Clouds.Cloud must both be set, or a NullReferenceException is thrown.
        /// </summary>
        public SystemCenterCloudQuota GetCloudQuota() 
        {
            return Clouds.Cloud.Quota;
        }
    }
    class SystemCenterClouds
    {
        public SystemCenterCloud Cloud { get; set; }
    }

    public class SystemCenterActions
    {
        public Stamp Stamp { get; set; }
    }

    public class SystemCenterNetworks
    {
        public List<Network> Network { get; set; }
    }

    public class SystemCenterSingleNetwork
    {
        public Network Network { get; set; }
    }

    class SystemCenterCloud
    {
        public string Id { get; set; }
        public string StampId { get; set; }
        public SystemCenterCloudQuota Quota { get; set; }
    }

    public class Stamp
    {
        public string Id { get; set; }
        /// <summary>
        /// Items are of type object, and each one is turned back into JSON text with ToString
        /// before it is parsed.
        /// </summary>
        public List<object> Action { get; set; }

        /// <summary>
        /// Deserializes the entries in order and stops at the first one whose MaximumNetwork is not
        /// empty. An entry that throws is skipped. If no entry matches, the result is whatever the
        /// last successful parse left, or an empty quota when nothing parsed.
        /// </summary>
        public SystemCenterActionQuota GetActionQuota()
        {
            var actionQuota = new SystemCenterActionQuota();
            
            foreach (var v in Action)
            {
                string jsonString = v.ToString();
                try
                {
                    actionQuota = SharedUtils.JsonHelper.Deserialize<SystemCenterActionQuota>(jsonString);
                    if (!actionQuota.MaximumNetwork.IsNullOrEmpty())
                    {
                        // Stops at the first entry that carries a network limit, so later entries
                        // are never read.
                        break;
                    }
                }
                catch (Exception) { }
            }
            return actionQuota;
        }
    }
    public class Network
    {
        public string Id { get; set; }
        public string StampId { get; set; }

    }
    class SystemCenterCloudQuota
    {
        public string RoleVMCount { get; set; }
        public string MemberVMCount { get; set; }
        public string RoleCPUCount { get; set; }
        public string MemberCPUCount { get; set; }
        public string RoleMemoryMB { get; set; }
        public string MemberMemoryMB { get; set; }
        public string RoleStorageGB { get; set; }
        public string MemberStorageGB { get; set; }
    }
    public class SystemCenterActionQuota
    {
        public string MaximumNetwork { get; set; }
        public string MaximumMemberNetwork { get; set; }
        public string MaximumBandwidthIn { get; set; }
        public string MaximumBandwidthOut { get; set; }
        public string MaximumVPNConnection { get; set; }
        public string MaximumMemberVPNConnection { get; set; }
        public string MaximumNATConnection { get; set; }
        public string MaximumMemberNATConnection { get; set; }
    }
}

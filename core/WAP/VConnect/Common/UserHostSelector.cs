/*
 * Supports placing a subscription on a vSphere host. GetQuota reads a subscription's CPU core and
 * memory quota from the repository. GetVSphereVUser returns a subscription's vSphere user,
 * creating and saving one on first use. GenerateResourcePool takes those quota values and that
 * user, creates a resource pool on a vSphere connection, subtracts the pool's reservation from the
 * connection's free capacity and records the reservation as a subscription-host row.
 */
using System.Net.Http;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Data.SqlClient;
using System.Dynamic;
using System;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SimpleClient;

namespace SelbeLix.WAP.VConnect.Common
{
    public class UserHostSelector
    {
        public UserHostSelector()
        {
        }

        public static void GetQuota(IVConnectRepository context,
             string subscriptionId,
             out int cpuCores,
             out long memorySizeMB)
        {
            // These defaults reach the caller only if the lookup throws; on success both are
            // replaced by the subscription's quota.
            cpuCores = 4;
            memorySizeMB = 1024;

            ISubscriptionData subscriptionData = context.GetSubscriptionData(subscriptionId);
            if (subscriptionData == null)
            {
                // A missing subscription throws a generic Exception rather than falling back to
                // the defaults above.
                throw new Exception("Fatal Error No SubscriptionData"); 
            }

            cpuCores = subscriptionData.CoresQuota;
            memorySizeMB = subscriptionData.MemoryMBQuota;
        }

        /// <summary>
        /// Gets the vSphere VUser.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <returns></returns>
        private static SubscriptionVUserData GetVSphereVUser(IVConnectRepository context, string subscriptionId)
        {
            SubscriptionVUserData vuser = context.SubscriptionVUsers.FirstOrDefault(s => s.SubscriptionId == subscriptionId);

            // Get-or-create: only the first call for a subscription creates a user, and the
            // immediate SaveChanges means later calls find the stored row.
            if (vuser == null)
            {
                vuser = new SubscriptionVUserData()
                {
                    LastUpdatedTime = DateTime.UtcNow,
                    UserName = SimpleClient.SimpleClient.GenerateRandomString(false),
                    SubscriptionId = subscriptionId
                };

                // The password is derived from the generated user name by
                // SimpleClient.GetPassword, so the name must be set first.
                vuser.Password = SimpleClient.SimpleClient.GetPassword(vuser.UserName);

                context.SubscriptionVUsers.Add(vuser);
                context.SaveChanges();
            }

            return vuser;
        }

        /// <summary>
        /// Generates the Resource Pool.
        /// </summary>
        /// <param name="vsphereConnectionData">The vsphere connection data.</param>
        /// <param name="context">The context.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="cpuCores">The cpu cores.</param>
        /// <param name="memorySizeMB">The memory size mb.</param>
        /// <param name="subscriptionVUser">The subscription VUser.</param>
        /// <returns></returns>
        private static bool GenerateResourcePool(VSphereConnectionData vsphereConnectionData, IVConnectRepository context, string subscriptionId, int cpuCores, long memorySizeMB, SubscriptionVUserData subscriptionVUser)
        {
            ResourcePoolAllocation pool = null;
            SimpleClient.SimpleClient simpleClient = new SimpleClient.SimpleClient(vsphereConnectionData.HostServerUrl, vsphereConnectionData.UserName, vsphereConnectionData.Password, vsphereConnectionData.IsNotDisableSSO, vsphereConnectionData.IsNotIgnoreCert);
            
            // The subscription id is passed for two arguments, and the pool details come back
            // through the ref parameter.
            bool created = simpleClient.CreateUserResourcePool(subscriptionVUser.UserName, subscriptionVUser.Password, subscriptionVUser.SubscriptionId, subscriptionVUser.SubscriptionId, cpuCores, memorySizeMB, ref pool);

            // If no pool was allocated, it returns false without any cleanup call.
            if (pool == null || pool.WasAllocated == false)
                return false;            

            // A pool that was allocated but not reported as created is deleted by subscription id;
            // the delete status is ignored and the method returns false.
            if (!created)
            {
                string status = "";
                simpleClient.DeleteManagedEntity(subscriptionVUser.SubscriptionId, out status);
                return false;
            }

            // Reduces the connection's free capacity in memory, for example AvailableCPUMHz 10000
            // and pool.CPUMHz 2000 leave 8000.
            vsphereConnectionData.AvailableCPUMHz -= pool.CPUMHz;
            vsphereConnectionData.AvailableMemoryMB -= pool.MemoryMB;

            // Stores the reserved CPU and memory per subscription and connection, so the
            // reservation can be traced back to the connection it came from.
            SubscriptionHostData subscriptionHostData = new SubscriptionHostData()
            {
                SubscriptionId = subscriptionId,
                VSphereConnectionId = vsphereConnectionData.ConnectionId,
                RPReservedCpuMHZ = pool.CPUMHz,
                RPReservedMemoryMB = pool.MemoryMB
            };
            context.SubscriptionHosts.Add(subscriptionHostData);
            context.SaveChanges();
            
            return true;
        }
    }
}

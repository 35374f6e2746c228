/*
 * Manages IP address pools through a repository factory: listing pools and their allocations,
 * deleting a pool, and creating or editing a pool along with its IP ranges and reserved addresses.
 * Add and Update both go through AddOrUpdateIpAddressPool, which loads or creates the pool and
 * matches the submitted range text against the stored ranges. For each range it then marks
 * reserved IPs and drops allocations that fall outside the range, and only after that saves. The
 * reserved-IP list is shared across that loop and shrinks as ranges claim its entries, so any
 * leftovers are addresses outside every range. Each instance method opens and disposes its own
 * context, while DeAllocateIP works on a context the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core;
using System.Linq;
using System.Runtime.CompilerServices;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.IpPools;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public partial class IpAddressPoolsService : AbstractService
    {
        /// <summary>
        /// Source of short-lived repository contexts; every instance method creates one inside a
        /// using block, so no context outlives a single call.
        /// </summary>
        private readonly IVConnectRepositoryFactory _repositoryFactory;

        public IpAddressPoolsService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
            : base(isAdmin)
        {
            _repositoryFactory = repositoryFactory;
        }

        public List<IpAddressPoolOut> GetAll()
        {
            var result = new List<IpAddressPoolOut>();
            if (!_repositoryFactory.ValidateDbSetting())
            {
                return result;
            }

            using (var context = _repositoryFactory.Create())
            {
                // ToList runs the query first, so the IpAddressPoolOut constructor is applied in
                // memory; LINQ to Entities cannot translate a constructor that takes arguments.
                result = context.IpAddressPools.ToList().Select(x => new IpAddressPoolOut(x)).ToList();
            }

            return result;
        }

        public void Add(IpAddressPoolInput input)
        {
            AddOrUpdateIpAddressPool(input);
        }

        public void Update(IpAddressPoolInput input)
        {
            AddOrUpdateIpAddressPool(input);
        }

        public void Delete(int id)
        {
            // Unlike the read methods, this does not check ValidateDbSetting. An id with no
            // matching pool is a no-op and nothing is saved.
            using (var context = _repositoryFactory.Create())
            {
                var ipAddressPool = context.IpAddressPools.SingleOrDefault(x => x.Id == id);
                if (ipAddressPool != null)
                {
                    context.IpAddressPools.Remove(ipAddressPool);
                    context.SaveChanges();
                }
            }
        }

        public void AddOrUpdateIpAddressPool(IpAddressPoolInput input)
        {
            // Every throw below happens before SaveChanges, so a rejected input leaves the
            // database untouched once the context is disposed.
            using (var context = _repositoryFactory.Create())
            {
                bool addRanges = true;

                IpAddressPoolData ipAddressPool = null;

                if (input.Id > 0)
                {
                    // Eager-loads ranges and their allocations so that the in-memory collections
                    // used for matching, reservation and pruning are populated.
                    ipAddressPool =
                        context.IpAddressPools.Include("IpAddressRanges.IpAddressAllocations")
                            .SingleOrDefault(x => x.Id == input.Id);
                    if (ipAddressPool == null)
                    {
                        throw new SelbeLixOpError(
                            $"There is not an existing ip address pool with id '{input.Id}' to update.");
                    }

                    UpdateIpAddressPoolAttributes(ipAddressPool, input);
                }
                else
                {
                    ipAddressPool = new IpAddressPoolData();
                    UpdateIpAddressPoolAttributes(ipAddressPool, input);
                    // Add returns the tracked entity, which is kept so that ranges attached below
                    // belong to the tracked pool.
                    ipAddressPool = context.IpAddressPools.Add(ipAddressPool);
                }

                var existingIpAddressesToBeReserved = new List<string>();
                if (!string.IsNullOrEmpty(input.ReservedIpAddresses))
                {
                    existingIpAddressesToBeReserved = input.ReservedIpAddresses.Split(new[] { "," }, StringSplitOptions.None).ToList();
                }

                if (!string.IsNullOrEmpty(input.IpAddressRanges))
                {
                    string invalidString = null;
                    // Any text that cannot be parsed comes back in invalidString, and the whole
                    // update is rejected.
                    var inputIpAddressRanges = IpAddressHelper.GetIpRanges(input.IpAddressRanges, out invalidString, ipAddressPool.Id, ipAddressPool);
                    if (!string.IsNullOrEmpty(invalidString))
                    {
                        throw new SelbeLixOpError($"'{invalidString}' is not a valid input IP range");
                    }

                    foreach (var inputIpAddressRange in inputIpAddressRanges)
                    {
                        // The snapshot is retaken on each pass, so a range added in an earlier
                        // iteration can be matched by a later input range.
                        var existingIpRanges = ipAddressPool.IpAddressRanges.ToList();
                        string currentStartingIp = inputIpAddressRange.StartingIp;
                        string currentEndingIp = inputIpAddressRange.EndingIp;
                        IpAddressRangeData matchingIpAddressRange = null;
                        var sameStartIpRanges = IpAddressHelper.GetRangesContainingIp(currentStartingIp, existingIpRanges);
                        // If the start IP hits more than one stored range, the stored data already
                        // overlaps and there is no single range to edit, so the update stops.
                        if (sameStartIpRanges.Count > 1)
                        {
                            throw new SelbeLixOpError($"Unexpected: Range '{inputIpAddressRange}' already presents in '{sameStartIpRanges.Count}' ranges in database'");                                                       
                        }
                        var sameEndIpRanges = IpAddressHelper.GetRangesContainingIp(currentEndingIp, existingIpRanges);
                        if (sameEndIpRanges.Count > 1)
                        {
                            throw new SelbeLixOpError($"Unexpected: Range '{inputIpAddressRange}' already presents in '{sameEndIpRanges.Count}' ranges in database'");
                        }

                        if (sameEndIpRanges.Count == 1 && sameStartIpRanges.Count == 1)
                        {
                            // Start and end landing in two different stored ranges would mean
                            // merging them, which is refused.
                            if (sameStartIpRanges[0] != sameEndIpRanges[0])
                            {
                                throw new SelbeLixOpError(
                                    $"Unexpected: in input '{inputIpAddressRange}', stating Ip address exists in range {"{" + sameStartIpRanges[0].GetRangeString() + "}"}, while ending Ip exits in {"{" + sameEndIpRanges[0].GetRangeString() + "}"}.");
                            }
                            matchingIpAddressRange = sameStartIpRanges[0];
                        }

                        if (matchingIpAddressRange == null)
                        {
                            if (sameStartIpRanges.Count == 1)
                            {
                                matchingIpAddressRange = sameStartIpRanges[0];

                            }
                            else if (sameEndIpRanges.Count == 1)
                            {
                                matchingIpAddressRange = sameEndIpRanges[0];
                            }
                        }

                        // Editing the matched range in place keeps its existing allocations
                        // attached; only an input range with no match is added as new.
                        if (matchingIpAddressRange != null)
                        {
                            matchingIpAddressRange.StartingIp = currentStartingIp;
                            matchingIpAddressRange.EndingIp = currentEndingIp;
                        }
                        else
                        {
                            ipAddressPool.IpAddressRanges.Add(inputIpAddressRange);
                        }

                        var currentRange = matchingIpAddressRange ?? inputIpAddressRange;
                        // Reservation runs before pruning, so a newly reserved IP is in place and
                        // is not counted among the plain allocations checked against the new
                        // bounds.
                        MarkIpAddressesReserved(existingIpAddressesToBeReserved, currentRange, context);
                        SortIpAddressAllocations(currentRange, context);
                    }

                    // MarkIpAddressesReserved removes each IP it handled from the shared list, so
                    // anything still here fell outside every submitted range.
                    if (existingIpAddressesToBeReserved.Count > 0)
                    {
                        throw new SelbeLixOpError($"Cannot update the reserved IP Addresses. IPs '{string.Join(",", existingIpAddressesToBeReserved)}' are not in the given ranges.");
                    }

                    var ipsToBeReleased = new List<IpAddressRangeData>();
                    // Stored ranges that do not equal any parsed input range, by
                    // IpAddressRangeData.Equals, are deleted along with whatever the context
                    // cascades.
                    foreach (var range in ipAddressPool.IpAddressRanges.ToList())
                    {
                        if (!inputIpAddressRanges.Exists(x => x.Equals(range)))
                        {
                            ipsToBeReleased.Add(range);
                        }
                    }

                    foreach (var range in ipsToBeReleased)
                    {
                        context.IpAddressRanges.Remove(range);
                    }
                }
                else
                {
                    // An empty range text clears every range from the pool.
                    foreach (var range in ipAddressPool.IpAddressRanges.ToList())
                    {
                        context.IpAddressRanges.Remove(range);
                    }
                }

                if (addRanges)
                {
                    context.SaveChanges(); // need to save changes to release IPs accordingly. Otherwise there may be constrain issues.
                    foreach (var range in ipAddressPool.IpAddressRanges)
                    {
                        // ToList forces the lazy Select to run SortAllocations on every allocation
                        // of every remaining range; the projected list itself is discarded.
                        range.IpAddressAllocations.Select(SortAllocations).ToList();
                    }
                    context.SaveChanges(); // need to release constrain issues.
                }
            }
        }

        /// <summary>
        /// Mark IPs reserved including the ones already allocated and the ones to be allocated. And output the reserved IPs which are not in the range.
        /// </summary>
        private void MarkIpAddressesReserved(List<string> ipAddressesToBeReserved, IpAddressRangeData ipAddressRange, IVConnectRepository context)
        {
            // Snapshots are taken before any change, so allocations added or removed in the loop
            // below do not affect the reserved and released sets.
            var linkedIpAllocations = ipAddressRange.IpAddressAllocations.ToList();
            var reservedIpAllocations = linkedIpAllocations.Where(x => x.IsReserved).ToList();
            var processedIps = new List<string>();
            var allocatedAndReservedIps = reservedIpAllocations.Select(x => x.IpAddress).ToList();
            // Reserved IPs in this range that are no longer requested. For example, with .5 and .6
            // reserved and ".6,.7" requested, .5 is released.
            var reservedIpsToBeReleased = allocatedAndReservedIps.Except(ipAddressesToBeReserved).ToList();
            var ipsInRange = IpAddressHelper.GetIpAddressesInRange(ipAddressRange.GetStartingIp(), ipAddressRange.GetEndingIp(), true);
            foreach (var ipAddress in ipAddressesToBeReserved)
            {
                // An address already allocated in this range cannot be switched to reserved, and
                // the whole update fails.
                if (linkedIpAllocations.Any(x => x.IpAddress == ipAddress && x.IsAllocated))
                {
                    throw new SelbeLixOpError(
                        $"Cannot update the reserved IP Addresses. The IP '{ipAddress}', which has alread been allocated, is trying to reserved. ");
                }

                if (ipsInRange.Contains(ipAddress))
                {
                    if (!allocatedAndReservedIps.Contains(ipAddress))
                    {
                        // An existing reserved allocation for the same IP elsewhere is removed, so
                        // the reservation moves to this range instead of being duplicated.
                        var currentAllocation = context.IpAddressAllocations.FirstOrDefault(x => x.IpAddress == ipAddress && x.IsReserved);
                        if (currentAllocation != null)
                        {
                            context.IpAddressAllocations.Remove(currentAllocation);
                        }
                        ipAddressRange.IpAddressAllocations.Add(new IpAddressAllocationData
                        {
                            IpAddress = ipAddress,
                            IsReserved = true,
                            UpdatedOn = DateTime.UtcNow
                        });
                    }

                    // Only in-range IPs are recorded, so out-of-range entries stay in the caller's
                    // list for its later check.
                    processedIps.Add(ipAddress);
                }
            }

            foreach (var ipAddress in reservedIpsToBeReleased)
            {
                var currentAllocation = reservedIpAllocations.FirstOrDefault(x => x.IpAddress == ipAddress);
                context.IpAddressAllocations.Remove(currentAllocation);
            }

            // Mutates the caller's list; in the example above, .6 and .7 are removed and any
            // out-of-range entries remain.
            ipAddressesToBeReserved.RemoveAll(x => processedIps.Contains(x));
        }

        /// <summary>
        /// De-allocate ip allocated to vm in old ranges but not in latest range.
        /// </summary>
        private void SortIpAddressAllocations(IpAddressRangeData ipRange, IVConnectRepository context)
        {
            // Only plain allocations are checked; reserved entries are handled by
            // MarkIpAddressesReserved.
            var portIpAddressAllocations = ipRange.IpAddressAllocations.ToList().Where(x => x.IsAllocated && !x.IsReserved).ToList();
            var ipsInRange = IpAddressHelper.GetIpAddressesInRange(ipRange.GetStartingIp(),
                ipRange.GetEndingIp(), true);
            var ipsToBeRelease = new List<IpAddressAllocationData>();
            foreach (var allocatedIp in portIpAddressAllocations)
            {
                // After a range shrinks, for example from .1-.100 to .1-.50, an allocation at .80
                // is no longer in ipsInRange and is removed.
                if (!ipsInRange.Contains(allocatedIp.IpAddress))
                {
                    ipsToBeRelease.Add(allocatedIp);
                }
            }
            context.IpAddressAllocations.RemoveRange(ipsToBeRelease);
        }

        public static void DeAllocateIP(IVConnectOpsProviderRepository context, int vmConfigId)
        {
            try
            {
                // Any failure while loading or clearing the allocations returns silently without
                // saving, as the catch below notes.
                var vmIpAllocations = context.GetIpAddressAllocations(vmConfigId, true, false);
                foreach (var ipAddressAllocation in vmIpAllocations)
                {
                    ipAddressAllocation.IsAllocated = false;
                    // Clears both the allocated flag and the VM link, so GetIpAddressAllocations
                    // no longer reports the address as allocated.
                    ipAddressAllocation.LinkedVMConfigDataId = 0;
                }

            }
            catch (Exception)
            {
                //DE-allocate Ip address is not part of the operation and does not need to pass the operation on.
                return;
            }

            var retryCount = 0;
            // Up to five save attempts on update and concurrency errors, without reloading
            // entities in between. After the fifth failure the method returns and nothing is
            // logged.
            while (retryCount < 5)
            {
                try
                {
                    context.SaveChanges();
                    break;
                }
                catch (DbUpdateConcurrencyException)
                {
                    retryCount += 1;
                }
                catch (UpdateException)
                {
                    retryCount += 1;
                }
                catch (DbUpdateException)
                {
                    retryCount += 1;
                }
                catch (Exception ex)
                {
                    EventLogLogger.LogError($"DeAllocateIP_Failed. '{vmConfigId}' failed to deallocate IP addresses due to: {ex}");
                    break;
                }
            }
        }

        private static void UpdateIpAddressPoolAttributes(IpAddressPoolData ipAddressPool, IpAddressPoolInput input)
        {
            ipAddressPool.Name = input.Name;
            ipAddressPool.SubnetMask = input.SubnetMask;
            ipAddressPool.DefaultGateway = input.DefaultGateway;
            ipAddressPool.AlternateGateway = input.AlternateGateway;
            ipAddressPool.Dns = input.Dns;
            ipAddressPool.Wins = input.Wins;
            // The raw comma-separated reserved text is stored as given; the parsed copy only
            // drives the allocation records.
            ipAddressPool.ReservedIpAddresses = input.ReservedIpAddresses;
        }

        public List<IpAddressAllocationOut> GetIpAddressAllocations(int ipAddressPoolId)
        {
            var result = new List<IpAddressAllocationOut>();
            // Returns an empty list instead of querying when the database setting does not
            // validate.
            if (!_repositoryFactory.ValidateDbSetting())
            {
                return result;
            }
            using (var context = _repositoryFactory.Create())
            {
                var allocationData = context.IpAddressAllocations.Where(x => x.IpAddressPoolId == ipAddressPoolId).ToList();
                foreach (var data in allocationData)
                {
                    var ipOut = new IpAddressAllocationOut(data);
                    // A VM name is looked up only for allocated entries, with one query each. An
                    // allocation whose linked VM is not found keeps the VMName the constructor
                    // gave it.
                    if (ipOut.IsAllocated)
                    {
                        var vmData = context.VMConfigDatas.FirstOrDefault(x => x.Id == data.LinkedVMConfigDataId);
                        if (vmData != null)
                        {
                            ipOut.VMName = vmData.VMName;
                        }
                    }
                    result.Add(ipOut);
                }
            }
            return result;

        }
    }


}

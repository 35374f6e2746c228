/*
 * Declares empty Data Domain types for MTrees, tenant MTree lists, storage units with their input
 * and update forms, and DD Boost users.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.DataDomain
{
    public class MTree
    {
    }

    public class TenantSubscriptionMTrees
    {
    }

    public class StorageUnit
    {
    }

    public class StorageUnitIn
    {
    }

    public class StorageUnitUpdate
    {
    }

    public class DDBoostUser
    {
    }
}

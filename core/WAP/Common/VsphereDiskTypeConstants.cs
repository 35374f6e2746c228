/*
 * Display names of the three vSphere disk provisioning types: thick eager-zeroed, thick
 * lazy-zeroed and thin.
 */
using System;

namespace SelbeLix.WAP.Common
{
    public class VsphereDiskTypeConstants
    {
        public const string ThickEagerZeroed = "Thick Provision Eager Zeroed";
        public const string ThickLazyZeroed = "Thick Provision Lazy Zeroed";
        public const string Thin = "Thin Provision";
    }
}

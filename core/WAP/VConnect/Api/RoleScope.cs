/*
 * Bit flags for the levels a role can cover; combine them bitwise.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api
{
    [Flags]
    public enum RoleScope
    {
        None = 0,
        Subscription = 2,
        ResourceGroup = 4,
        Resource = 8,
    }
}

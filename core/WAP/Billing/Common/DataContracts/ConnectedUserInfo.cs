/*
 * Identifies a connected user by id and role names; ToString, both Equals overloads, GetHashCode
 * and the operators all go through one lowercased key from GetKey, so users match when id and
 * ordered roles agree ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ConnectedUserInfo : IEquatable<ConnectedUserInfo>
    {
        public string UserId { get; set; }
        
        public List<string> UserRoles { get; set; }

        public ConnectedUserInfo()
        {
            UserRoles = new List<string>();
        }

        public ConnectedUserInfo(string userId, IEnumerable<string> userRoles)
            : this()
        {
            UserId = userId;
            UserRoles.AddRange(userRoles);
        }

        public override string ToString()
        {
            return GetKey();
        }
        
        private string GetKey()
        {
            // Example: UserId "Bob" with roles Admin and User gives "bob:admin-user"; with no
            // roles it gives "bob", and a null id gives an empty prefix.
            string key = UserId != null ? UserId.ToLower() : string.Empty;
            
            if (UserRoles != null && UserRoles.Count > 0)
            {
                // Roles join in list order, so the same roles in another order give a different
                // key and compare unequal.
                key += ":" + String.Join("-", UserRoles.Select(ur => ur.ToLower()));
            }
            
            return key;
        }
        
        public override bool Equals(object obj)
        {
            ConnectedUserInfo objAsCui = obj as ConnectedUserInfo;

            if (objAsCui == null)
            {
                return false;
            }
            return GetKey().Equals(objAsCui.GetKey(), System.StringComparison.OrdinalIgnoreCase);
            
        }

        public bool Equals(ConnectedUserInfo other)
        {
            if (other == null)
                return false;

            if (Object.ReferenceEquals(this, other))
                return true;

            return GetKey().Equals(other.GetKey(), StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return GetKey().GetHashCode();
        }
        
        public static bool operator ==(ConnectedUserInfo left, ConnectedUserInfo right)
        {
            // Object.Equals handles null on either side before calling Equals, so two nulls
            // compare equal.
            return Object.Equals(left, right);
        }

        public static bool operator !=(ConnectedUserInfo left, ConnectedUserInfo right)
        {
            return !Object.Equals(left, right);
        }
    }
}

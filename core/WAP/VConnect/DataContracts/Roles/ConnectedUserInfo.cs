/*
 * Represents a user id with an ordered role list, identified by a lowercase key string built once
 * in the public constructor, such as "ann:admin-ops". ToString, both Equals overloads and
 * GetHashCode all read that cached key, so instances with the same id and the same roles in the
 * same order are equal whatever their case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
	public class ConnectedUserInfo : IEquatable<ConnectedUserInfo>
    {
        string _key = null;

        public string UserId { get; private set; }
        /// <summary>
        /// Each read returns a new copy, so callers cannot change the list behind the cached key.
        /// </summary>
        public IEnumerable<string> UserRoles { get { return _userRoles.ToList(); } }
        List<string> _userRoles = new List<string>();

        ConnectedUserInfo()
        {
        }

        protected ConnectedUserInfo(string userId)
            : this()
        {
            UserId = userId;
        }

        public ConnectedUserInfo(string userId, IEnumerable<string> userRoles)
            : this(userId)
        {
            if (userRoles != null)
            {
                _userRoles.AddRange(userRoles);
            }

            // Roles cannot change after this point, so the key stays valid for the object's
            // lifetime.
            _key = GetKey();
        }

        public override string ToString()
        {
            return _key;
        }

        string GetKey()
        {
            // With id "Ann" and roles "Admin","Ops" this yields "ann:admin-ops"; with no roles it
            // yields just "ann".
            var key = UserId != null ? UserId.ToLower() : string.Empty;

            if (UserRoles != null && _userRoles.Count > 0)
            {
                key += ":" + string.Join("-", UserRoles.Select(ur => ur.ToLower()));
            }

            return key;
        }

        public override bool Equals(object obj)
        {
            var roleInfo = obj as ConnectedUserInfo;

            // The overloaded == goes through Object.Equals, so this is true when obj was null or
            // not this type.
            if (roleInfo == default(ConnectedUserInfo))
            {
                return false;
            }

            return _key?.Equals(roleInfo._key, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        public bool Equals(ConnectedUserInfo other)
        {
            if ((object)other == null)
            {
                return false;
            }

            // Checking for the same reference first makes an instance equal itself even when _key
            // is null.
            if ((object)this == (object)other)
            {
                return true;
            }

            return _key?.Equals(other._key, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        public override int GetHashCode()
        {
            // The key is already lowercase, so equal keys give equal hashes under the
            // case-insensitive comparison.
            return _key?.GetHashCode() ?? base.GetHashCode();
        }

        public static bool operator ==(ConnectedUserInfo left, ConnectedUserInfo right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(ConnectedUserInfo left, ConnectedUserInfo right)
        {
            return !Object.Equals(left, right);
        }

        /// <summary>
        /// When no roles are passed, params supplies an empty array, so the key is just the
        /// lowercased id.
        /// </summary>
        public static ConnectedUserInfo Create(string userId, params string[] userRoles)
        {
            return new ConnectedUserInfo(userId, userRoles);
        }
    }
}

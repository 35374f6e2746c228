/*
 * Connection settings for a remote session to a VM, by address, protocol and credentials. The
 * nested constants hold the parameter and form field names that go with them.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class GuacamoleProperties
    {
        public int VMConfigId { get; set; }

        public string IPAddress { get; set; }

        public string Protocol { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Security { get; set; }

        /// <summary>
        /// Like Security, this is kept as a string rather than a bool, so it is passed through as
        /// text.
        /// </summary>
        public string IgnoreCert { get; set; }


        /// <summary>
        /// Guacamole connection parameter names, and the form field of its JSON sign-in.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// Each of these four constants is the name under which the matching property above is
            /// sent.
            /// </summary>
            public const string Username = "username";
            public const string Password = "password";
            public const string Security = "security";
            public const string IgnoreCert = "ignore-cert";
            /// <summary>
            /// This one pairs with no property above, and its value differs from its name.
            /// </summary>
            public const string Token = "data";
        }
    }
}

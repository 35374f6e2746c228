/*
 * A base for info records that carry a version and a type. Version and Type fall back to defaults
 * whenever they are unset or set to null.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class InfoBase
    {
        private string _version;
        private string _type;

        public string Version
        {
            get
            {
                return _version ?? "1.0.0.0";
            }
            set
            {
                _version = value;
            }
        }

        // return the name of the class by default if type is not set
        public string Type
        {
            get
            {
                // GetType returns the runtime type, so a derived class reports its own full name.
                return _type ?? this.GetType().FullName;
            }
            set
            {
                _type = value;
            }
        }
    }
}

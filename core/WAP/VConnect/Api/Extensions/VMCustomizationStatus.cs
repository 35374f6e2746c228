/*
 * Serializable customization status record for one VM. StatusConstants lists string codes, each
 * equal to its own constant name, covering a VM that has not started, customization progress and
 * outcome, and password reset failure.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    [Serializable]
    public class VMCustomizationStatus
    {
        public string VMId { get; set; }
        public string VMName { get; set; }
        public string VMUniqueId { get; set; }
        /// <summary>
        /// Status is a plain string, so matching it against StatusConstants codes uses exact,
        /// case-sensitive string equality.
        /// </summary>
        public string Status { get; set; }
        public string Message { get; set; }

        public class StatusConstants
        {
            public const string VmNotStarted = "VmNotStarted";
            public const string CustomizationNotStarted = "CustomizationNotStarted";
            public const string CustomizationNotStartedTimeout = "CustomizationNotStartedTimeout";
            public const string CustomizationStarted = "CustomizationStarted";
            public const string CustomizationSucceeded = "CustomizationSucceeded";
            public const string CustomizationFailed = "CustomizationFailed";
            public const string CustomizationSkipped = "CustomizationSkipped";
            public const string PasswordResetFailed = "PasswordResetFailed";
        }
    }
}

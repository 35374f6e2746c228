/*
 * Pairs a PowerShell publish result with an elapsed-time field.
 */
using System;
using System.Web;

namespace SelbeLix.AzureStack.Billing.Gallery
{
    public class PublishToGalleryPsResult
    {
        public TimeSpan TimeTaken { get; set; }

        public PowershellResult Result { get; set; }

    }
}

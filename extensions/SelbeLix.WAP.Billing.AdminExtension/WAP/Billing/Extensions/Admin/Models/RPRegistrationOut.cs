/*
 * Outcome of a resource provider registration. The (bool, string) constructor records a flag and
 * message and leaves ResourceProvider null, while the provider constructor marks success with no
 * message.
 */
using Microsoft.WindowsAzure.Server.AdminManagement;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Models
{
    public class RPRegistrationOut
    {
            public ResourceProvider ResourceProvider { get; set; }
            public bool IsSuccess{ get; set; } 
            public string Message { get; set; } 

            public RPRegistrationOut(bool isSuccess, string message)
            {
                IsSuccess = isSuccess;
                Message = message;
            }
            public RPRegistrationOut(ResourceProvider resourceProvider)
            {
                IsSuccess = true;
                ResourceProvider = resourceProvider;
            }
    }
}

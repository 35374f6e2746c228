/*
 * Keeps admin connection settings in one static field shared by all requests until the application
 * restarts: the GET action returns a copy without the password, and the PUT action swaps in the
 * caller's object.
 */
namespace SelbeLix.Api.Controllers
{
    using System;
    using System.Web.Http;
    using SelbeLix.ApiClient.DataContracts;

    public class AdminSettingsController : ApiController
    {
        public static AdminSettings settings = new AdminSettings
        {
            EndpointAddress = "https://api.example:8013",
            Username = "admin",
            Password = "Password",
        };

        [HttpGet]
        public AdminSettings GetAdminSettings()
        {
            // Only the endpoint and user name are copied into the reply, so Password comes back
            // null.
            return new AdminSettings { EndpointAddress = settings.EndpointAddress, Username = settings.Username };
        }

        [HttpPut]
        public void UpdateAdminSettings(AdminSettings newSettings)
        {
            if (newSettings == null)
            {
                throw new ArgumentNullException("newSettings");
            }

            // The whole object is replaced, so any setting the caller leaves out becomes its
            // default.
            settings = newSettings;
        }
    }
}

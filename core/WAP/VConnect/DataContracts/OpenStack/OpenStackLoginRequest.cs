/*
 * Builds the JSON body for a password-based token request. The four-argument constructor creates
 * an Auth whose identity lists the "password" method with the user's name, domain and password,
 * and whose scope names one project. Json.NET serializes the nesting as auth, then identity with
 * methods and password.user, and auth, then scope with project. For example, arguments "d", "u",
 * "p", "x" give a user named "u" under domain "d" and a scope whose project id is "x". Each nested
 * class is filled only through its constructor, so every level is created together from those four
 * strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using SelbeLix.Operations.Common;
namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class OpenStackAuthTokenRequest
    {
        public OpenStackAuthTokenRequest()
        {
            //usere this constructor for deserilization.
        }
        public OpenStackAuthTokenRequest(string domain,string user,string password, string project)
        {
            this.auth = new Auth(domain, user, password, project);
        }
        [JsonProperty("auth")]
        public Auth auth { get; set; }
    }
    public class User
    {
        public User(string domain, string user, string password)
        {
            this.Name = user;
            // The domain string is wrapped in a Domain object, so it serializes as a nested object
            // under "domain".
            this.Domain = new Domain(domain);
            this.Password = password;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("domain")]
        public Domain Domain { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// This class wraps the user for the "password" key; it is separate from the string Password
    /// property on User.
    /// </summary>
    public class Password
    {
        public Password(string domain,string user,string password)
        {
            this.User = new User(domain, user,password);
        }

        [JsonProperty("user")]
        public User User { get; set; }
    }

    public class Identity
    {
        public Identity(string domain,string user,string password)
        {
            // The methods list always holds exactly one entry, "password", matching the Password
            // block set on the next line.
            this.Methods = new List<string>();
            this.Methods.Add("password");
            this.Password = new Password(domain, user, password);
        }
        [JsonProperty("methods")]
        public IList<string> Methods { get; set; }

        [JsonProperty("password")]
        public Password Password { get; set; }
    }

    public class Scope
    {
        public Scope(string project)
        {
            // The project argument is stored as the project's id.
            this.Project = new Project { ProjectId = project };
        } 

        [JsonProperty("project")]
        public Project Project { get; set; }
    }

    public class Auth
    {
        public Auth(string domain,string user,string password,string project)
        {
            this.Identity = new Identity(domain, user, password);
            this.Scope = new Scope(project);
        }

        [JsonProperty("identity")]
        public Identity Identity { get; set; }

        [JsonProperty("scope")]
        public Scope Scope { get; set; }
    }
}

/*
 * Wraps the OpenStack REST APIs: identity (tokens, projects, users, roles, role grants), compute
 * (images, zones, flavors, servers, key pairs, power actions, resize, hypervisors), network
 * (security groups, rules, networks) and block storage (volumes). Each public call builds a URL
 * from the base URL, a service port and a versioned path. It sends the request through
 * MakeGetRequest, MakePostRequest or a client from GetClient, checks the status with
 * EnsureSuccessStatusCode, and maps the JSON body onto a data contract with Newtonsoft.Json. The
 * connection fields are set once by a constructor, and the token is fetched on the first GetClient
 * call and shared by later requests on the same instance. Failures surface as SelbeLixOpError
 * carrying the HTTP reason phrase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack
{
    /// <summary>
    /// Thin REST client over OpenStack identity, compute, network and block storage endpoints. Each
    /// request opens a new HttpClient that carries the cached token.
    /// </summary>
    public class VConnectOpenStackClient
    {
        private string _url;
        private string _domain;
        private string _user;
        private string _password;
        /// <summary>
        /// Scopes the token requested in GetToken; methods that take their own projectId parameter
        /// put that value in their URL instead.
        /// </summary>
        private string _projectId;
        /// <summary>
        /// Compute, network and block storage are reached on these ports at the connection's base
        /// URL, while identity calls use the base URL with no port.
        /// </summary>
        private const int ComputeServicePort = 8774;
        private const int NetworkServicePort = 9696;
        private const int BlockStoragePort = 8776;

        /// <summary>
        /// Takes raw connection values; an empty or null domain is replaced through GetDomainName.
        /// </summary>
        public VConnectOpenStackClient(string url, string domain, string user, string password, string projectId)
        {
            _url = url;
            _user = user;
            _password = password;
            _projectId = projectId;
            _domain = GetDomainName(domain);
        }

        /// <summary>
        /// An empty tenantProjectId keeps the connection's own project, so the token is scoped to
        /// it.
        /// </summary>
        public VConnectOpenStackClient(OpenStackConnection connection, string tenantProjectId = null)
        {
            // The connection is dereferenced at once, so a null connection throws
            // NullReferenceException here.
            _url = connection.Url;
            _user = connection.UserName;
            _password = connection.Password;
            _domain = GetDomainName(connection.Domain);
            // For example, a tenantProjectId of "" or null falls back to connection.ProjectId,
            // while "abc" replaces it.
            _projectId = string.IsNullOrEmpty(tenantProjectId) ? connection.ProjectId : tenantProjectId;
        }


        /// <summary>
        /// It keeps the previous behaviour for default domain of OpenStack application.
        /// We need to use the same for old connection/application definitions.
        /// </summary>
        private string GetDomainName(string domainName)
        {
            // Both null and "" map to "default"; a whitespace-only domain such as " " is passed
            // through unchanged.
            if (!string.IsNullOrEmpty(domainName))
                return domainName;
            else
                return "default";
        }

        /// <summary>
        /// GetClient reads this on every request to fill the X-Auth-Token header; the value lives
        /// in _token.
        /// </summary>
        public string Token
        {
            get
            {
                // The token is fetched once, synchronously, on first use and then reused for every
                // later request; nothing here renews it.
                if (string.IsNullOrEmpty(_token))
                {
                    // Task.Run moves GetToken onto a thread-pool thread before blocking, so its
                    // awaits do not need the caller's context. GetAwaiter().GetResult rethrows a
                    // failure such as SelbeLixOpError without wrapping it, and _token stays empty,
                    // so the next read tries again.
                    _token = Task.Run(() => GetToken()).GetAwaiter().GetResult();
                }

                return _token;
            }
            // Assignments are ignored, so the token can only come from GetToken.
            set {}
        }

        /// <summary>
        /// Null or empty means no token has been fetched yet.
        /// </summary>
        private string _token;

        /// <summary>
        /// Lists images through the compute port, filtered to status active.
        /// </summary>
        public async Task<OpenStackImageResponse> GetVmTemplates()
        {
            string requestUrl = string.Format("{0}:{1}/v2.1/images?status=active", _url, ComputeServicePort);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching VM templates");
            return JsonConvert.DeserializeObject<OpenStackImageResponse>(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Reads availability zones from the compute service.
        /// </summary>
        public async Task<OpenStackAvailabiityZones> GetZones()
        {
            string requestUrl = string.Format("{0}:{1}/v2.1/os-availability-zone", _url, ComputeServicePort);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching Availability Zones");
            return JsonConvert.DeserializeObject<OpenStackAvailabiityZones>(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Unwraps the Flavors list from the VMFlavors envelope instead of returning the envelope.
        /// </summary>
        public async Task<List<Flavor>> GetComputeInstances()
        {
            // Built with a doubled slash before "flavors"; the request is sent with the URL
            // exactly as it is formed here.
            string requestUrl = string.Format("{0}:{1}/v2.1//flavors/detail", _url, ComputeServicePort);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching Compute Instances");
            var jsonResult = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<VMFlavors>(jsonResult);
            return result.Flavors;
        }

        /// <summary>
        /// Serializes the request as given and returns only the new server's id from the response's
        /// server object; the caller can pass that id to GetVirtualMachineById.
        /// </summary>
        public async Task<string> CreateServer(CreateInstanceRequest server)
        {
            string requestUrl = string.Format("{0}:{1}/v2.1/servers", _url, ComputeServicePort);
            var jsonInput = JsonConvert.SerializeObject(server);
            HttpResponseMessage response = await MakePostRequest(requestUrl, jsonInput);
            EnsureSuccessStatusCode(response, "Error occurred while creating VM");
            var result = JsonConvert.DeserializeObject<CreateInstanceResponse>(await response.Content.ReadAsStringAsync());
            return result.Server.Id;
        }

       /// <summary>
       /// An unknown instance id gives a non-success status, which throws through
       /// EnsureSuccessStatusCode.
       /// </summary>
       public async Task<OpenStackVMDetails> GetVirtualMachineById(string instanceId)
        {
            string requestUrl = string.Format("{0}:{1}/v2.1/servers/{2}", _url, ComputeServicePort,instanceId);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching VM details");
            var result = JsonConvert.DeserializeObject<OpenStackVMDetails>(await response.Content.ReadAsStringAsync());
            return result;
        }

        /// <summary>
        /// Returns the raw response without a status check, so the caller decides how to treat
        /// failures such as a missing server.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteVm(string instanceId)
        {
            // Same URL as GetVirtualMachineById; only the HTTP verb differs.
            string requestUrl = string.Format("{0}:{1}/v2.1/servers/{2}", _url, ComputeServicePort, instanceId);
            using (var client = GetClient(requestUrl))
            {
                var deleteUrl = new Uri(requestUrl);
                HttpResponseMessage response = await client.DeleteAsync(deleteUrl);
                return response;
            }
        }

        /// <summary>
        /// Applies the uuid query filter to the server list; the result is deserialized into
        /// OpenStackServers whatever the filter.
        /// </summary>
        public async Task<OpenStackServers> GetServers(string uuid=null)
        {
            // With uuid null the filter value is empty, giving "servers?uuid=".
            string requestUrl = string.Format("{0}:{1}/v2.1/servers?uuid={2}", _url, ComputeServicePort,uuid);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching the servers list");

            var result = JsonConvert.DeserializeObject<OpenStackServers>(await response.Content.ReadAsStringAsync());
            return result;
        }

        /// <summary>
        /// The caller's input is wrapped in CreateKeyPairRequest before serializing, and only the
        /// KeyPair part of the response is returned.
        /// </summary>
        public async Task<OpenStackKeyPair> CreateKeyPair(CreateKeyPair keyPairName)
        {
            string requestUrl = string.Format("{0}:{1}/v2.1/os-keypairs", _url, ComputeServicePort);
            CreateKeyPairRequest keyPair = new CreateKeyPairRequest(keyPairName);
            var jsonInput = JsonConvert.SerializeObject(keyPair);
            HttpResponseMessage response = await MakePostRequest(requestUrl, jsonInput);
            EnsureSuccessStatusCode(response, "Error occurred while creating KeyPair");
            var result = JsonConvert.DeserializeObject<CreateKeyPairResponse>(await response.Content.ReadAsStringAsync());

            return result.KeyPair;
        }

        /// <summary>
        /// Network calls use the network port and a v2.0 path, unlike the v2.1 compute paths.
        /// </summary>
        public async Task<OpenStackSecurityGroupInfo> CreateSecurityGroup(CreateSecurityGroupRequest createSecurityGroupInput)
        {
            string requestUrl = string.Format("{0}:{1}/v2.0/security-groups", _url, NetworkServicePort);
            var jsonInput = JsonConvert.SerializeObject(createSecurityGroupInput);
            HttpResponseMessage response = await MakePostRequest(requestUrl, jsonInput);
            EnsureSuccessStatusCode(response, "Error occurred while creating security group");
            var result = JsonConvert.DeserializeObject<CreateSecurityGroupResponse>(await response.Content.ReadAsStringAsync());

            return result.SecurityGroup;
        }

        /// <summary>
        /// Only the status matters here; the response body is not read.
        /// </summary>
        public async Task AddSecurityGroupRule(AddSecurityGroupRuleRequest addSecurityRuleInput)
        {
            string requestUrl = string.Format("{0}:{1}/v2.0/security-group-rules", _url, NetworkServicePort);
            var jsonInput = JsonConvert.SerializeObject(addSecurityRuleInput);
            HttpResponseMessage response = await MakePostRequest(requestUrl, jsonInput);
            EnsureSuccessStatusCode(response, "Error occurred while adding security group rule");
        }

        /// <summary>
        /// Filters by both name and project_id, so the same name in another project is not
        /// returned.
        /// </summary>
        public async Task<OpenStackSecurityGroupInfo> GetSecurityGroup(string groupName,string projectId)
        {
            string requestUrl = string.Format("{0}:{1}/v2.0/security-groups?name={2}&project_id={3}", _url, NetworkServicePort, groupName,projectId);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching the security group details");
            var result = JsonConvert.DeserializeObject<SecurityGroupList>(response.Content.ReadAsStringAsync().Result);
            // Returns null when no group matches the name in that project.
            var securityGroupInfo = result.SecurityGroups?.FirstOrDefault();
            return securityGroupInfo;
        }

        /// <summary>
        /// Lists the rules of one group by id; the id can come from GetSecurityGroup or
        /// CreateSecurityGroup.
        /// </summary>
        public async Task<ListOfSecurityGroupRules> GetSecurityGroupRules(string securityGroupId)
        {
            string requestUrl = string.Format("{0}:{1}/v2.0/security-group-rules?security_group_id={2}", _url, NetworkServicePort, securityGroupId);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching security rule details");
            var result = JsonConvert.DeserializeObject<ListOfSecurityGroupRules>(response.Content.ReadAsStringAsync().Result);
            return result;
        }

        /// <summary>
        /// Filters by the projectId argument, which can differ from the project the token is scoped
        /// to.
        /// </summary>
        public async Task<OpenStackConnectionNetworks> GetNetworks(string projectId)
        {
            string requestUrl = string.Format("{0}:{1}/v2.0/networks?project_id={2}", _url, NetworkServicePort, projectId);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching network details");
            var result = JsonConvert.DeserializeObject<OpenStackConnectionNetworks>(response.Content.ReadAsStringAsync().Result);
            return result;
        }

        /// <summary>
        /// Accepts "on", "off", "rebootGuest", "suspend" and "resume" in any case; any other value
        /// throws before a request is sent. A reboot is always soft. The response is returned
        /// unchecked.
        /// </summary>
        public async Task<HttpResponseMessage> MakeServerAction(string instanceId, string operation)
        {
            // Every power action posts to the same /action endpoint; the type of the serialized
            // body selects the action.
            string requestUrl = string.Format("{0}:{1}/v2.1/servers/{2}/action", _url, ComputeServicePort, instanceId);

            // Each branch below either replaces this value or throws, so the empty string is never
            // sent.
            object actionType = "";
            // A null operation throws NullReferenceException here, before any request.
            if (operation.Equals("on", StringComparison.OrdinalIgnoreCase))
            {
                actionType = new ActionStart();
            }
            else if (operation.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                actionType = new ActionStop();
            }
            else if (operation.Equals("rebootGuest", StringComparison.OrdinalIgnoreCase))
            {
                actionType = new ActionReboot("SOFT");
            }
            else if (operation.Equals("suspend", StringComparison.OrdinalIgnoreCase))
            {
                actionType = new ActionSuspend();
            }
            else if (operation.Equals("resume", StringComparison.OrdinalIgnoreCase))
            {
                actionType = new ActionResume();
            }
            else
                throw new SelbeLixOpError("Invaild/Unknown power operation : " + operation);
            // For example, "OFF" matches case-insensitively and serializes an ActionStop.
            var jsonInput = JsonConvert.SerializeObject(actionType);
            HttpResponseMessage response = await MakePostRequest(requestUrl, jsonInput);
            return response;
        }

        /// <summary>
        /// Identity calls use the base URL with no port and a v3 path.
        /// </summary>
        public async Task<string> CreateProject(CreateProjectInput project)
        {
            string requestUrl = string.Format("{0}/identity/v3/projects", _url);
            var jsonInput = JsonConvert.SerializeObject(project);
            HttpResponseMessage response = await MakePostRequest(requestUrl, jsonInput);
            EnsureSuccessStatusCode(response, "Error occurred while creating a project");
            // The response body is parsed with the same type used for the request.
            var result = JsonConvert.DeserializeObject<CreateProjectInput>(await response.Content.ReadAsStringAsync());
            // Returns only the new project's id, which can be passed to AssignRoleToUserOnProject.
            return result.Project.ProjectId;
        }

        public async Task<string> GetUser(string userName)
        {
            string requestUrl = string.Format("{0}/identity/v3/users?name={1}", _url, userName);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching the user details");
            var result = JsonConvert.DeserializeObject<ListOfUsers>(response.Content.ReadAsStringAsync().Result);
            // These identity lookups return the first match, or null when nothing matches the
            // name.
            string userId = result.UsersList.Select(x => x.UserId).FirstOrDefault();
            return userId;
        }

        /// <summary>
        /// Looks up a role id by name on the identity service.
        /// </summary>
        public async Task<string> GetRole(string roleName)
        {
            string requestUrl = string.Format("{0}/identity/v3/roles?name={1}", _url, roleName);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching the role details");
            var result = JsonConvert.DeserializeObject<ListOfRoles>( response.Content.ReadAsStringAsync().Result);
            string roleId = result.Roles.Select(x => x.RoleId).FirstOrDefault();
            return roleId;
        }

        /// <summary>
        /// Looks up a project id by name on the identity service.
        /// </summary>
        public async Task<string> GetProject(string projectName)
        {
            string requestUrl = string.Format("{0}/identity/v3/projects?name={1}", _url, projectName);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching the project details");
            var result = JsonConvert.DeserializeObject<ListOfProjects>(response.Content.ReadAsStringAsync().Result);
            string projectId = result.Projects.Select(x => x.ProjectId).FirstOrDefault();
            return projectId;
        }

        /// <summary>
        /// The three ids can come from GetProject or CreateProject, GetUser and GetRole; any of
        /// those may return null, which would then be formatted into the path as empty.
        /// </summary>
        public async Task AssignRoleToUserOnProject(string projectId, string userId, string roleId)
        {
            string requestUrl = string.Format("{0}/identity/v3/projects/{1}/users/{2}/roles/{3}", _url, projectId, userId, roleId);
            using (var client = GetClient(requestUrl))
            {
                var uri = new Uri(requestUrl);
                // The role assignment is a PUT with an empty JSON body.
                HttpContent body = new StringContent("", Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PutAsync(uri, body);
                EnsureSuccessStatusCode(response, "Error occurred while assigning user role to the project");
            }
        }

        /// <summary>
        /// The resize has to be followed by ConfirmReconfigureVM to finish the flavor change.
        /// </summary>
        public async Task ReconfigureVM(string instanceId, string flavorRef)
        {
            // Builds the client directly rather than through MakePostRequest, but sends the same
            // UTF-8 JSON body and checks the status.
            string requestUrl = string.Format("{0}:{1}/v2.1/servers/{2}/action", _url, ComputeServicePort, instanceId);
            var reconfigureOp = new ActionResize(flavorRef);
            using (var client = GetClient(requestUrl))
            {
                var jsonInput = JsonConvert.SerializeObject(reconfigureOp);
                var uri = new Uri(requestUrl);
                HttpContent body = new StringContent(jsonInput, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, body);
                EnsureSuccessStatusCode(response, "Error occurred while requesting to configure VM");
            }
        }

        public async Task ConfirmReconfigureVM(string instanceId)
        {
            // Posts to the same /action endpoint as ReconfigureVM, with a confirm-resize body.
            string requestUrl = string.Format("{0}:{1}/v2.1/servers/{2}/action", _url, ComputeServicePort, instanceId);
            var confirmReconfigureOp = new ActionConfirmResize();
            using (var client = GetClient(requestUrl))
            {
                var jsonInput = JsonConvert.SerializeObject(confirmReconfigureOp);
                var uri = new Uri(requestUrl);
                HttpContent body = new StringContent(jsonInput, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, body);
                EnsureSuccessStatusCode(response, "Error occurred while configuring VM");
            }
        }

        /// <summary>
        /// Filters the detailed volume list by id within the given project.
        /// </summary>
        public async Task<OpenStackVolumeDetail> GetVolumeInfo(string projectId, string volumeId)
        {
            // Block storage paths include the project id, unlike the compute paths.
            string requestUrl = string.Format("{0}:{1}/v3/{2}/volumes/detail?id={3}", _url, BlockStoragePort, projectId,volumeId);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching volume details");
            var result = JsonConvert.DeserializeObject<OpenStackVolumeDetail>(response.Content.ReadAsStringAsync().Result);
            return result;
        }

        /// <summary>
        /// Reads hypervisor details from the compute service.
        /// </summary>
        public async Task<OpenStackHypervisors> GetHypervisors()
        {
            string requestUrl = string.Format("{0}:{1}/v2.1/os-hypervisors/detail", _url, ComputeServicePort);
            HttpResponseMessage response = await MakeGetRequest(requestUrl);
            EnsureSuccessStatusCode(response, "Error occurred while fetching hypervisor details");
            var result = JsonConvert.DeserializeObject<OpenStackHypervisors>(response.Content.ReadAsStringAsync().Result);
            return result;
        }
        /// <summary>
        /// Gets a token scoped to the domain, user and project given to this client; the token is
        /// read from the X-Subject-Token response header, not from the body.
        /// </summary>
        public async Task<string> GetToken()
        {
            // Identity path on the base URL, without a service port.
            string authUrl = string.Format("{0}/identity/v3/auth/tokens", _url);
            // Uses a plain HttpClient rather than GetClient, since GetClient reads Token, and
            // Token calls back into GetToken.
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(authUrl);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Carries the client's domain, user, password and project id, so the token is
                // scoped from these fields.
                var jsonInput = new OpenStackAuthTokenRequest(_domain, _user, _password,_projectId);
                HttpContent body = new StringContent(JsonConvert.SerializeObject(jsonInput), Encoding.UTF8, "application/json");

                var uri = new Uri(authUrl);

                var response = await client.PostAsync(uri, body);
                // A failed login surfaces as SelbeLixOpError, which the Token getter rethrows to
                // the request that needed the token.
                EnsureSuccessStatusCode(response, "Error occurred while creating connection, please contact administrator");
                // HttpHeaders.GetValues throws InvalidOperationException if the header is absent,
                // so a success response without X-Subject-Token fails here.
                return response.Headers.GetValues("X-Subject-Token").FirstOrDefault();
            }
        }

        /// <summary>
        /// The response is returned unchecked; callers that need success call
        /// EnsureSuccessStatusCode themselves.
        /// </summary>
        public async Task<HttpResponseMessage> MakeGetRequest(string url)
        {
            // The authenticated client carries the cached token, and a token fetch happens here if
            // none exists yet.
            using (var client = GetClient(url))
            {
                var getUrl = new Uri(url);
                var response = await client.GetAsync(getUrl);
                return response;
            }
        }

        /// <summary>
        /// Sends inputJson unchanged as a UTF-8 body with media type application/json.
        /// </summary>
        public async Task<HttpResponseMessage> MakePostRequest(string url, string inputJson)
        {
            using (var client = GetClient(url))
            {
                HttpContent body = new StringContent(inputJson, Encoding.UTF8, "application/json");

                var postUrl = new Uri(url);

                var response = await client.PostAsync(postUrl, body);
                return response;
            }
        }

        /// <summary>
        /// Reading Token here can trigger a blocking call to GetToken the first time a client is
        /// built.
        /// </summary>
        public HttpClient GetClient(string url)
        {
            // A new client is created for each call and is disposed by the caller's using block.
            HttpClient client = new HttpClient();
            // Callers also pass the same absolute Uri to the send methods, so this base address is
            // not used to resolve a relative path.
            client.BaseAddress = new Uri(url);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Every request goes out with this header.
            client.DefaultRequestHeaders.Add("X-Auth-Token", Token);
            return client;
        }

        /// <summary>
        /// Throws with the given message followed by the HTTP reason phrase; the response body is
        /// not read.
        /// </summary>
        public void EnsureSuccessStatusCode(HttpResponseMessage response,string errorMessage)
        {
            // IsSuccessStatusCode is true only for 2xx codes. For example, a 404 with reason "Not
            // Found" gives "Error occurred while fetching VM details. Error Details: Not Found".
            if (!response.IsSuccessStatusCode)
            {
                // The reason phrase goes in the message and is also passed as the second argument.
                throw new SelbeLixOpError(string.Format("{0}. Error Details: {1}", errorMessage, response.ReasonPhrase), response.ReasonPhrase);
            }
        }
    }
}

/*
 * Defines the JSON bodies by nesting. Each request class wraps one inner object under the single
 * root key the service expects, for example "server", "keypair", "security_group" or "project".
 * Each response class mirrors the same root key so Json.NET can read the reply back. JsonProperty
 * attributes map the C# names to the wire names, which are mostly snake_case. Where a null must
 * not reach the wire, the attribute sets NullValueHandling.Ignore; every other null member is
 * written as JSON null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    // Request and response bodies of the OpenStack compute (servers, flavors, key pairs, server
    // actions), networking (security groups and rules) and identity (projects, users, roles) calls
    // that VConnectOpenStackClient makes.

    public class Flavor
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class VMFlavors
    {
        [JsonProperty("flavors")]
        public List<Flavor> Flavors { get; set; }
    }

    public class NetworkItem
    {
        /// <summary>
        /// The only constructor takes the network reference, so each entry is built with its id
        /// already set; it is written as {"uuid": networkRef}.
        /// </summary>
        public NetworkItem(string networkRef)
        {
            NetworkRef = networkRef;
        }

        [JsonProperty("uuid")]
        public string NetworkRef { get; set; }
    }

    public class SecurityGroup
    {
        /// <summary>
        /// Written as {"name": name}. Security groups in a server create body are referred to by
        /// name, not by id.
        /// </summary>
        public SecurityGroup(string name)
        {
            Name = name;
        }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class CreateInstance
    {
        [JsonProperty("name")]
        public string InstanceName { get; set; }

        [JsonProperty("imageRef")]
        public string ImageRef { get; set; }

        [JsonProperty("flavorRef")]
        public string FlavorRef { get; set; }

        /// <summary>
        /// Each NetworkItem becomes one {"uuid": ...} entry in the "networks" array.
        /// </summary>
        [JsonProperty("networks")]
        public List<NetworkItem> Network { get; set; }

        /// <summary>
        /// Left out of the body when null, so the request carries no zone unless one is set.
        /// </summary>
        [JsonProperty("availability_zone", NullValueHandling = NullValueHandling.Ignore)]
        public string AvailabilityZone { get; set; }

        /// <summary>
        /// Has no Ignore setting, so a null key pair name is sent as "key_name": null.
        /// </summary>
        [JsonProperty("key_name")]
        public string KeyPairName { get; set; }

        [JsonProperty("security_groups")]
        public List<SecurityGroup> SecurityGroups { get; set; }
    }

    public class CreateInstanceRequest
    {
        /// <summary>
        /// Produces {"server": {...}}, the root object the create call sends.
        /// </summary>
        public CreateInstanceRequest(CreateInstance server)
        {
            Server = server;
        }

        [JsonProperty("server")]
        public CreateInstance Server { get; set; }
    }

    /// <summary>
    /// Shared by the create, detail and list responses, which read only the id, name and status of
    /// a server.
    /// </summary>
    public class ServerDetail
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class CreateInstanceResponse
    {
        [JsonProperty("server")]
        public ServerDetail Server { get; set; }
    }

    public class OpenStackVMDetails
    {
        [JsonProperty("server")]
        public ServerDetail ServerDetail { get; set; }
    }

    public class OpenStackServers
    {
        [JsonProperty("servers")]
        public List<ServerDetail> ServersList { get; set; }
    }

    /// <summary>
    /// A key pair request carries only the name. The reply, read through OpenStackKeyPair, includes
    /// the public and private key.
    /// </summary>
    public class CreateKeyPair
    {
        [JsonProperty("name")]
        public string KeyPairName { get; set; }
    }

    public class CreateKeyPairRequest
    {
        public CreateKeyPairRequest(CreateKeyPair keyPair)
        {
            KeyPair = keyPair;
        }

        [JsonProperty("keypair")]
        public CreateKeyPair KeyPair { get; set; }
    }

    public class OpenStackKeyPair
    {
        [JsonProperty("name")]
        public string KeyPairName { get; set; }

        [JsonProperty("public_key")]
        public string PublicKey { get; set; }

        [JsonProperty("private_key")]
        public string PrivateKey { get; set; }
    }

    public class CreateKeyPairResponse
    {
        [JsonProperty("keypair")]
        public OpenStackKeyPair KeyPair { get; set; }
    }

    public class CreateSecurityGroup
    {
        [JsonProperty("name")]
        public string SecurityGroupName { get; set; }

        /// <summary>
        /// Sent with the name so the group is created under the given project.
        /// </summary>
        [JsonProperty("project_id")]
        public string ProjectId { get; set; }
    }

    public class CreateSecurityGroupRequest
    {
        public CreateSecurityGroupRequest(CreateSecurityGroup securityGroup)
        {
            SecurityGroup = securityGroup;
        }

        [JsonProperty("security_group")]
        public CreateSecurityGroup SecurityGroup { get; set; }
    }

    public class OpenStackSecurityGroupInfo
    {
        [JsonProperty("id")]
        public string SecurityGroupId { get; set; }

        [JsonProperty("name")]
        public string SecurityGroupName { get; set; }
    }

    public class CreateSecurityGroupResponse
    {
        [JsonProperty("security_group")]
        public OpenStackSecurityGroupInfo SecurityGroup { get; set; }
    }

    public class SecurityGroupList
    {
        [JsonProperty("security_groups")]
        public List<OpenStackSecurityGroupInfo> SecurityGroups { get; set; }
    }

    /// <summary>
    /// Serves both as the body of a new rule and as an item of a rule list. The id is omitted when
    /// null, so a new rule is sent without one, while rules that are read back carry theirs.
    /// </summary>
    public class AddSecurityGroupRule
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string RuleId { get; set; }

        [JsonProperty("security_group_id")]
        public string SecurityGroupId { get; set; }

        [JsonProperty("direction")]
        public string Direction { get; set; }

        [JsonProperty("ethertype")]
        public string EtherType { get; set; }

        [JsonProperty("protocol")]
        public string Protocol { get; set; }

        /// <summary>
        /// Nullable ports with no Ignore setting: a rule without a port range, for example an ICMP
        /// rule, is sent with both bounds as null.
        /// </summary>
        [JsonProperty("port_range_min")]
        public int? MinPortRange { get; set; }

        [JsonProperty("port_range_max")]
        public int? MaxPortRange { get; set; }

        [JsonProperty("remote_ip_prefix")]
        public string IpRange { get; set; }
    }

    public class AddSecurityGroupRuleRequest
    {
        public AddSecurityGroupRuleRequest(AddSecurityGroupRule rule)
        {
            SecurityRule = rule;
        }

        [JsonProperty("security_group_rule")]
        public AddSecurityGroupRule SecurityRule { get; set; }
    }

    public class ListOfSecurityGroupRules
    {
        [JsonProperty("security_group_rules")]
        public List<AddSecurityGroupRule> SecurityRules { get; set; }
    }

    /// <summary>
    /// The action classes have a single object member whose key is the action name. A new
    /// ActionStart() with Start left null serializes to {"os-start":null}, the body of a start
    /// action.
    /// </summary>
    public class ActionStart
    {
        [JsonProperty("os-start")]
        public object Start { get; set; }
    }

    public class ActionStop
    {
        [JsonProperty("os-stop")]
        public object Stop { get; set; }
    }

    public class ActionSuspend
    {
        [JsonProperty("suspend")]
        public object Suspend { get; set; }
    }

    public class ActionResume
    {
        [JsonProperty("resume")]
        public object Resume { get; set; }
    }

    public class ActionConfirmResize
    {
        [JsonProperty("confirmResize")]
        public object ConfirmResize { get; set; }
    }

    public class ActionReboot
    {
        /// <summary>
        /// ActionReboot("HARD") serializes to {"reboot":{"type":"HARD"}}; the caller supplies the
        /// reboot type text.
        /// </summary>
        public ActionReboot(string type)
        {
            Reboot = new RebootType { Type = type };
        }

        [JsonProperty("reboot")]
        public RebootType Reboot { get; set; }

        public class RebootType
        {
            [JsonProperty("type")]
            public string Type { get; set; }
        }
    }

    public class ActionResize
    {
        /// <summary>
        /// ActionResize("42") serializes to {"resize":{"flavorRef":"42"}}. A resize is completed by
        /// a separate ActionConfirmResize body.
        /// </summary>
        public ActionResize(string flavorRef)
        {
            Resize = new ResizeFlavor { FlavorRef = flavorRef };
        }

        [JsonProperty("resize")]
        public ResizeFlavor Resize { get; set; }

        public class ResizeFlavor
        {
            [JsonProperty("flavorRef")]
            public string FlavorRef { get; set; }
        }
    }

    public class Project
    {
        /// <summary>
        /// Omitted when null, so a project being created is sent with its name only, while listed
        /// projects carry their id.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string ProjectId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class CreateProjectInput
    {
        /// <summary>
        /// The parameterless constructor lets Json.NET create the object when reading it back.
        /// </summary>
        public CreateProjectInput()
        {
        }

        /// <summary>
        /// Wraps the name in the "project" root key: {"project":{"name":projectName}}.
        /// </summary>
        public CreateProjectInput(string projectName)
        {
            Project = new Project { Name = projectName };
        }

        [JsonProperty("project")]
        public Project Project { get; set; }
    }

    public class ListOfProjects
    {
        [JsonProperty("projects")]
        public List<Project> Projects { get; set; }
    }

    public class UserItem
    {
        [JsonProperty("id")]
        public string UserId { get; set; }
    }

    public class ListOfUsers
    {
        [JsonProperty("users")]
        public List<UserItem> UsersList { get; set; }
    }

    public class RoleItem
    {
        [JsonProperty("id")]
        public string RoleId { get; set; }
    }

    public class ListOfRoles
    {
        [JsonProperty("roles")]
        public List<RoleItem> Roles { get; set; }
    }
}

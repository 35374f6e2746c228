using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.ComponentModel;
using System;
using System.Runtime.CompilerServices;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    #region template

    #region copied from ARM template classes common-unchanged

    #region ARM common-- components

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ARMResourceBase
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("type", Required = Required.Always)]
        public string Type { get; set; }

        [JsonProperty("dependsOn")]
        public ObservableCollection<string> DependsOn { get; set; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        [JsonProperty("apiVersion", Required = Required.Always)]
        public string ApiVersion { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static ARMResourceBase FromJson(string data) {
            return JsonConvert.DeserializeObject<ARMResourceBase>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ProxyResourceBase : ARMResourceBase
    {
        [JsonProperty("location")]
        public ResourceLocations Location { get; set; }

        public new string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static new ProxyResourceBase FromJson(string data) {
            return JsonConvert.DeserializeObject<ProxyResourceBase>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ResourceBase : ARMResourceBase
    {
        [JsonProperty("location")]
        public ResourceLocations Location { get; set; }

        [JsonProperty("tags")]
        public object Tags { get; set; }

        [JsonProperty("copy")]
        public ResourceCopy Copy { get; set; } = new ResourceCopy();

        public bool ShouldSerializeCopy()
        {
            return Copy != null && (Copy.Name != null || Copy.Count != null);
        }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        public new string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static new ResourceBase FromJson(string data) {
            return JsonConvert.DeserializeObject<ResourceBase>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ResourceSku
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("tier")]
        public string Tier { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        [JsonProperty("family")]
        public string Family { get; set; }

        [JsonProperty("capacity")]
        public int Capacity { get; set; }


        public string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static ResourceSku FromJson(string data) {
            return JsonConvert.DeserializeObject<ResourceSku>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ResourceCopy
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("count")]
        public string Count { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static ResourceCopy FromJson(string data) {
            return JsonConvert.DeserializeObject<ResourceCopy>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ResourcePlan
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("promotionCode")]
        public string PromotionCode { get; set; }

        [JsonProperty("publisher")]
        public string Publisher { get; set; }

        [JsonProperty("product")]
        public string Product { get; set; }


        public string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static ResourcePlan FromJson(string data) {
            return JsonConvert.DeserializeObject<ResourcePlan>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ResourceLocations
    {
        public string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static ResourceLocations FromJson(string data) {
            return JsonConvert.DeserializeObject<ResourceLocations>(data, new JsonSerializerSettings());
        }
    }

    #endregion
    #endregion

    #region Template-specific Classes

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ARMResourceBase2
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("type", Required = Required.Always)]
        public string Type { get; set; }

        [JsonProperty("dependsOn")]
        public ObservableCollection<string> DependsOn { get; set; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("apiVersion", Required = Required.AllowNull)]
        public string ApiVersion { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static ARMResourceBase2 FromJson(string data) {
            return JsonConvert.DeserializeObject<ARMResourceBase2>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class proxyResourceBase : ARMResourceBase2
    {
        [JsonProperty("location")]
        public new resourceLocations Location { get; set; }

        public new string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static new proxyResourceBase FromJson(string data)
        {
            return JsonConvert.DeserializeObject<proxyResourceBase>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class resourceBase : ARMResourceBase2
    {
        [JsonProperty("location")]
        public new resourceLocations Location { get; set; }

        [JsonProperty("tags")]
        public object Tags { get; set; }

        [JsonProperty("copy")]
        public resourceCopy Copy { get; set; } = new resourceCopy();

        public bool ShouldSerializeCopy()
        {
            return Copy != null && (Copy.Name != null || Copy.Count != null);
        }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        public new string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static new resourceBase FromJson(string data)
        {
            return JsonConvert.DeserializeObject<resourceBase>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class resourceSku
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("tier")]
        public string Tier { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        [JsonProperty("family")]
        public string Family { get; set; }

        [JsonProperty("capacity")]
        public int Capacity { get; set; }


        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static resourceSku FromJson(string data)
        {
            return JsonConvert.DeserializeObject<resourceSku>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class resourceCopy
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("count")]
        public string Count { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static resourceCopy FromJson(string data)
        {
            return JsonConvert.DeserializeObject<resourceCopy>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class resourcePlan
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("promotionCode")]
        public string PromotionCode { get; set; }

        [JsonProperty("publisher")]
        public string Publisher { get; set; }

        [JsonProperty("product")]
        public string Product { get; set; }


        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static resourcePlan FromJson(string data)
        {
            return JsonConvert.DeserializeObject<resourcePlan>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class resourceLocations
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static resourceLocations FromJson(string data)
        {
            return JsonConvert.DeserializeObject<resourceLocations>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ArmParameter
    {
        [JsonProperty("type", Required = Required.Always)]
        public ParameterTypes Type { get; set; }

        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

        [JsonProperty("allowedValues")]
        public ObservableCollection<object> AllowedValues { get; set; } = new System.Collections.ObjectModel.ObservableCollection<object>();

        [JsonProperty("metadata")]
        public object Metadata { get; set; }

        [JsonProperty("minValue", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MinValue { get; set; }

        [JsonProperty("maxValue", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MaxValue { get; set; }

        [JsonProperty("minLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MinLength { get; set; }

        [JsonProperty("maxLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static ArmParameter FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ArmParameter>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class parameter2
    {
        [JsonProperty("type", Required = Required.Always)]
        public parameterTypes Type { get; set; }

        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

        [JsonProperty("allowedValues")]
        public ObservableCollection<object> AllowedValues { get; set; } = new System.Collections.ObjectModel.ObservableCollection<object>();

        [JsonProperty("metadata")]
        public object Metadata { get; set; }

        [JsonProperty("minValue", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MinValue { get; set; }

        [JsonProperty("maxValue", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MaxValue { get; set; }

        [JsonProperty("minLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MinLength { get; set; }

        [JsonProperty("maxLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? MaxLength { get; set; }


        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static parameter2 FromJson(string data)
        {
            return JsonConvert.DeserializeObject<parameter2>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class Output
    {
        [JsonProperty("type", Required = Required.Always)]
        public ParameterTypes Type { get; set; }

        [JsonProperty("value", Required = Required.Always)]
        public object Value { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static Output FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Output>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class output
    {
        [JsonProperty("type", Required = Required.Always)]
        public parameterTypes Type { get; set; }

        [JsonProperty("value", Required = Required.Always)]
        public object Value { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static output FromJson(string data)
        {
            return JsonConvert.DeserializeObject<output>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class KeyVaultReference
    {
        [JsonProperty("keyVault", Required = Required.Always)]
        public KeyVault KeyVault { get; set; } = new KeyVault();

        [JsonProperty("secretName", Required = Required.Always)]
        public string SecretName { get; set; }

        [JsonProperty("secretVersion")]
        public string SecretVersion { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static KeyVaultReference FromJson(string data)
        {
            return JsonConvert.DeserializeObject<KeyVaultReference>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class keyVaultReference
    {
        [JsonProperty("keyVault", Required = Required.Always)]
        public KeyVault2 KeyVault { get; set; } = new KeyVault2();

        [JsonProperty("secretName", Required = Required.Always)]
        public string SecretName { get; set; }

        [JsonProperty("secretVersion")]
        public string SecretVersion { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static keyVaultReference FromJson(string data)
        {
            return JsonConvert.DeserializeObject<keyVaultReference>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class NumberOrExpression
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static NumberOrExpression FromJson(string data)
        {
            return JsonConvert.DeserializeObject<NumberOrExpression>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class numberOrExpression
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static numberOrExpression FromJson(string data)
        {
            return JsonConvert.DeserializeObject<numberOrExpression>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ArmDeploymentParameters
    {
        [JsonProperty("$schema")]
        public string schema { get; set; } = "http://schema.management.azure.com/schemas/2015-01-01/deploymentParameters.json#";

        [JsonProperty("contentVersion")]
        public string ContentVersion { get; set; } = "1.0.0.0";

        [JsonProperty("parameters")]
        public Dictionary<string, ArmDeploymentParameter> Parameters { get; set; } = new Dictionary<string, ArmDeploymentParameter>();
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class Json70
    {
        [JsonProperty("$schema", Required = Required.Always)]
        public string schema { get; set; }

        [JsonProperty("contentVersion", Required = Required.Always)]
        public string ContentVersion { get; set; }

        [JsonProperty("parameters")]
        public Dictionary<string, parameter2> Parameters { get; set; } = new Dictionary<string, parameter2>();

        [JsonProperty("variables")]
        public object Variables { get; set; }

        [JsonProperty("resources", Required = Required.Always)]
        public ObservableCollection<Anonymous> Resources { get; set; } = new ObservableCollection<Anonymous>();

        [JsonProperty("outputs")]
        public Dictionary<string, output> Outputs { get; set; } = new Dictionary<string, output>();

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static Json70 FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Json70>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class Template
    {
        [JsonProperty("$schema", Required = Required.Always)]
        public string schema { get; set; }

        [JsonProperty("contentVersion", Required = Required.Always)]
        public string ContentVersion { get; set; }

        [JsonProperty("parameters")]
        public Dictionary<string, ArmParameter> Parameters { get; set; } = new Dictionary<string, ArmParameter>();

        [JsonProperty("variables")]
        public object Variables { get; set; }

        [JsonProperty("resources", Required = Required.Always)]
        public ObservableCollection<ARMResourceBase2> Resources { get; set; } = new ObservableCollection<ARMResourceBase2>();

        [JsonProperty("outputs")]
        public Dictionary<string, Output> Outputs { get; set; } = new Dictionary<string, Output>();

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static Template FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Template>(data, new JsonSerializerSettings());
        }

        public static Template LoadFromJson(string data)
        {
            return FromJson(data);
        }

        public static Template LoadFromFile(string filePath)
        {
            return LoadFromJson(System.IO.File.ReadAllText(filePath));
        }

        public static Template LoadFromUrl(string url)
        {
            using (var client = new System.Net.WebClient())
            {
                return LoadFromJson(client.DownloadString(url));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class KeyVault
    {
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static KeyVault FromJson(string data)
        {
            return JsonConvert.DeserializeObject<KeyVault>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class KeyVault2
    {
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static KeyVault2 FromJson(string data)
        {
            return JsonConvert.DeserializeObject<KeyVault2>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class Anonymous
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static Anonymous FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Anonymous>(data, new JsonSerializerSettings());
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class Anonymous2
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings());
        }

        public static Anonymous2 FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Anonymous2>(data, new JsonSerializerSettings());
        }
    }

    #endregion
    #endregion
}

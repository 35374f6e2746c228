using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // Templates and parameter definitions of the vConnect web API, its controllers hosted
    // in-process through Web API's pipeline on a plain {controller}/{action} route (the app's own
    // routes are hidden behind ResourceStringDecoder), as VConnectApiTests does.
    public class VConnectTemplatesApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_templates", "selbelix", "selbelix");

        static VConnectRepositoryFactory Factory() => VConnectTestDatabase.Create(DbSetting);

        // The request's database and signed-in admin.
        static IDisposable Request() => VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("admin@templates.test", new[] { "Admin" }));

        static ParamDef Form(string name)
        {
            var def = new ParamDef(name);
            def.Sections.Add(new Section { Title = "Basic" });
            def.Sections[0].Categories.Add(new Category { CategoryName = "Basic", Parameters = { new Parameter { Name = "AmiId", Type = Parameter.StringType, DefaultValue = "ami-7" } } });
            return def;
        }

        // An enabled AWS VM template definition, its form stored encrypted as the controller stores it.
        static int AddAwsTemplate(VConnectDataContext repo)
        {
            var template = new VMTemplateDefData { Name = "ami-7", DisplayName = "Linux 7", IsEnabled = true, Platform = OSPlatform.Linux, ConnectionType = ConnectionTypeEnum.Aws,
                TemplateParamDefString = ParamDefHelper.EncryptParamDef(ParamDefHelper.GetJson(Form("AwsLinux"))), IsEncrypted = true,
                Connection = new VSphereConnectionData { ConnectionName = "aws-templates", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
            repo.VMTemplateDefs.Add(template);
            repo.SaveChanges();
            return template.VMTemplateId;
        }

        [Fact]
        public void ResourceTemplate_VmRoleIsStoredWithItsTemplateAndTheGroupsSizes()
        {
            var factory = Factory();
            int templateId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                templateId = AddAwsTemplate(repo);
                repo.AddComputeInstance(new ComputeInstanceInput { Name = "t3.large", Category = "General", CPUCores = 2, MemoryMB = 8192, IsEnabled = true, ComputeInstanceGroup = "AwsDefault" });
            }
            using (Request())
            using (var client = Client())
            {
                var input = new CreateResourceTemplateInput { isAdd = true, Name = "web-tier" };
                input.ResourceRoles.Add(new ResourceRoleInput { Name = "web", Type = "VM", TemplateId = templateId });
                var created = client.PostAsJsonAsync("test/ResourceTemplates/CreateOrEditResourceTemplate", input).Result;
                Assert.True(created.IsSuccessStatusCode, created.Content?.ReadAsStringAsync().Result);

                long id;
                using (var repo = (VConnectDataContext)factory.Create())
                    id = repo.ResourceTemplates.Single(t => t.Name == "web-tier").Id;
                var export = Read<ResourceTemplateExportData>(client.GetAsync("test/ResourceTemplates/ExportResourceTemplate?resourceTemplateId=" + id).Result);
                var manifest = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(export.TemplateJson);

                var settings = manifest.Resources.Single(r => r.Name == "web").Properties.Get<Settings>().Values;
                Assert.Contains(settings, p => p.Name == "VirtualMachineTemplateId" && p.Value == templateId.ToString());
                Assert.Equal(new[] { "t3.large;2 vCPU, 8192 MB" }, manifest.Parameters["web_VmSize"].AllowedValues);
            }
        }

        // A template edit that leaves a role's secure setting blank keeps the stored value: the edit's merge
        // (ResourceTemplatesService.UpdateTemplateResourceProperties) puts it into the edited template's settings.
        [Fact]
        public void ResourceTemplate_EditLeavingASecureSettingBlankKeepsTheStoredValue()
        {
            ResourceTemplateManifestV1 Manifest(string password) => new ResourceTemplateManifestV1
            {
                Name = "web-tier",
                Resources = new List<ResourceDef> { new ResourceDef { Name = "web", Type = "VM",
                    Properties = new ResourceDefProperties { { Settings.Key, new Settings(new[] { new ParamVal { Name = "AdminPassword", Type = Parameter.SecureStringType, Value = password } }) } } } }
            };
            var edited = Manifest("");

            SelbeLix.WAP.VConnect.Api.Service.ResourceTemplatesService.UpdateTemplateResourceProperties(edited, Manifest("Stored#1"));

            Assert.Equal("Stored#1", edited.Resources.Single().Properties.Get<Settings>().Values.Single().Value);
        }

        [Fact]
        public void ResourceTemplate_GlobalTemplateIsEditedByItsOwnId()
        {
            var factory = Factory();
            ResourceTemplateData template;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                template = repo.AddResourceTemplate("arm-web", "{}", ResourceTemplateType.ArmTemplate, "admin", null, null, ResourceTemplateScopeType.Global);
                repo.SaveChanges();
            }
            var id = template.Id;
            using (Request())
            using (var client = Client())
            {
                var edited = client.PostAsJsonAsync("test/ResourceTemplates/Edit", new ResourceTemplateEditInput { ResourceTemplateId = id, Name = "arm-web-2", ResourceTemplateJson = "{}" }).Result;
                Assert.True(edited.IsSuccessStatusCode, edited.Content?.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal("arm-web-2", repo.ResourceTemplates.Single(t => t.Id == id).Name);
        }

        // An edit giving only the new name keeps the template's JSON and parameters; one giving new JSON and
        // no name keeps the name.
        [Fact]
        public void ResourceTemplate_EditKeepsWhatTheInputLeavesOut()
        {
            var factory = Factory();
            ResourceTemplateData template;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                template = repo.AddResourceTemplate("arm-db", "{\"resources\":[]}", ResourceTemplateType.ArmTemplate, "admin", "{\"size\":1}", null, ResourceTemplateScopeType.Global);
                repo.SaveChanges();
            }
            var id = template.Id;
            using (Request())
            using (var client = Client())
            {
                var renamed = client.PostAsJsonAsync("test/ResourceTemplates/Edit", new ResourceTemplateEditInput { ResourceTemplateId = id, Name = "arm-db-2" }).Result;
                Assert.True(renamed.IsSuccessStatusCode, renamed.Content?.ReadAsStringAsync().Result);
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    var stored = repo.ResourceTemplates.Single(t => t.Id == id);
                    Assert.Equal(new[] { "arm-db-2", "{\"resources\":[]}", "{\"size\":1}" }, new[] { stored.Name, stored.ResourceTemplateJson, stored.TemplateParametersJson });
                }
                var edited = client.PostAsJsonAsync("test/ResourceTemplates/Edit", new ResourceTemplateEditInput { ResourceTemplateId = id, ResourceTemplateJson = "{}" }).Result;
                Assert.True(edited.IsSuccessStatusCode, edited.Content?.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal("arm-db-2", repo.ResourceTemplates.Single(t => t.Id == id).Name);
        }

        [Fact]
        public void ResourceTemplate_ImportedTemplateIsListed()
        {
            Factory();
            using (Request())
            using (var client = Client())
            {
                var imported = client.PostAsJsonAsync("test/ResourceTemplates/ImportResourceTemplate", new ResourceTemplateImportData { TemplateJson = "{}", TemplateType = ResourceTemplateType.ArmTemplate }).Result;
                Assert.True(imported.IsSuccessStatusCode, imported.Content?.ReadAsStringAsync().Result);
                var listed = Assert.Single(Read<List<ResourceTemplateInfo>>(client.GetAsync("test/ResourceTemplates/Get").Result));
                Assert.Equal(ResourceTemplateBasicInfo.NewResourceTemplateName, listed.Name);
            }
        }

        [Fact]
        public void VMTemplateDefs_StoredDefinitionIsListedAndAddIsRefusedWithoutALicence()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
                AddAwsTemplate(repo);
            using (Request())
            using (var client = Client())
            {
                var listed = Assert.Single(Read<List<VMTemplateDef>>(client.GetAsync("test/VMTemplateDefs/Get").Result));
                Assert.Equal("Linux 7", listed.DisplayName);
                Assert.Equal("ami-7", listed.TemplateParamDef.GetParam("AmiId", null).DefaultValue);

                var add = client.PostAsJsonAsync("test/VMTemplateDefs/Add", new VMTemplateDefIn { Name = "ami-8", DisplayName = "Linux 8", ConnectionType = ConnectionTypeEnum.Aws, TemplateParamDef = Form("AwsLinux") }).Result;
                Assert.False(add.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", add.Content.ReadAsStringAsync().Result);
                Assert.Single(Read<List<VMTemplateDef>>(client.GetAsync("test/VMTemplateDefs/Get").Result));
            }
        }

        [Fact]
        public void ParamSpecs_StoredSpecIsListedWithItsDefinition()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.ParamSpecs.Add(new ParamSpecData { Name = "aws-network", ConnectionTypeHint = "Aws", OsTypeHint = "Linux", ParamDefJson = ParamDefHelper.EncryptParamDef(ParamDefHelper.GetJson(Form("AwsNetwork"))) });
                repo.SaveChanges();
            }
            using (Request())
            using (var client = Client())
            {
                var spec = Assert.Single(Read<List<ParamSpecInfo>>(client.GetAsync("test/ParamSpecs/Get").Result));
                Assert.Equal("aws-network", spec.Name);
                Assert.Equal("AwsNetwork", spec.ParamDef.Name);
                Assert.Equal("ami-7", spec.ParamDef.GetParam("AmiId", null).DefaultValue);
            }
        }
    }
}

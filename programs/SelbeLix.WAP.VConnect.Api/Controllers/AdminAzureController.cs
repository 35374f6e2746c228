/*
 * Serves admin endpoints for Azure connections. One returns the names of ARM template files found
 * on disk near the application, and another returns a list of Azure VM OS images. Templates are
 * found by scanning each relative folder in lookupPaths under the application base directory. OS
 * images come from a list fixed in code, or a single entry in demo mode, and that response is
 * cached on the server for three hours.
 */
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class AdminAzureController : AdminTenantCommonController
    {
        /// <summary>
        /// Captured once per controller instance; both lookup paths are resolved against it.
        /// </summary>
        protected readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Relative folders searched in order; with a base directory of C:\app\web\bin the first
        /// resolves two levels up to C:\app\ARMTemplates, the second to
        /// C:\app\web\bin\ARMTemplates.
        /// </summary>
        protected readonly string[] lookupPaths = { @"..\..\ARMTemplates", @"ARMTemplates" };
        public AdminAzureController() :
            base(true)
        {
        }

        [HttpGet, ActionName("GetArmTemplates")]
        public async Task<List<string>> GetArmTemplates(int connectionId)
        {
            var templates = new List<string>();

            // Every folder is scanned in turn; a missing one is skipped, and a template present in
            // both folders is listed twice.
            foreach (var armTemplateSubPaths in lookupPaths)
            {
                var armTemplatesPath = Path.Combine(baseDir, armTemplateSubPaths);
                if (Directory.Exists(armTemplatesPath))
                {
                    // Only the top level of the folder is searched; files in subfolders are not
                    // included.
                    var jsonArmTemplates = Directory.GetFiles(armTemplatesPath, "*.json");
                    foreach (var jsonArmTemplate in jsonArmTemplates)
                    {
                        // The id is the file name without its extension, so vm-basic.json becomes
                        // vm-basic.
                        var id = Path.GetFileNameWithoutExtension(jsonArmTemplate);
                        templates.Add(id);
                    }
                }
            }

            // An empty list is returned when neither folder exists or neither holds .json files.
            return templates;
        }    

        /// <summary>
        /// ServerTimeSpan is 60 * 60 * 3 = 10800 seconds, so the server reuses the list for three
        /// hours before building it again.
        /// </summary>
        [ActionName("GetAzureVMOSImages"), HttpGet, CacheOutput(ServerTimeSpan = 60 * 60 * 3)]
        public async Task<List<AzureVMOSImage>> GetAzureVMOSImages(int connectionId)
        {
            var list = new List<AzureVMOSImage>();
            
            // Demo mode returns one image and skips the fixed list.
            if (Utils.IsDemoMode)
            {
                list.Add(new AzureVMOSImage { Name = "ws-svrstd-dtc03", VMPlatform = "Linux" });
                return list;
            }
            
                // The list is fixed in code: three entries whose Name, Label and Description are
                // identical strings.
                list.Add(new AzureVMOSImage 
                            { 
                                Name = "av.wap02.acme.tech-CentOS-7.1-20151130", 
                                Label = "av.wap02.acme.tech-CentOS-7.1-20151130", 
                                Description = "av.wap02.acme.tech-CentOS-7.1-20151130", 
                                VMPlatform = "Linux" 
                });

                list.Add(new AzureVMOSImage 
                                        { 
                                            Name = "av.wap02.acme.tech-Windows-Server-2012-R2-Datacenter-image-20151130", 
                                            Label = "av.wap02.acme.tech-Windows-Server-2012-R2-Datacenter-image-20151130", 
                                            Description = "av.wap02.acme.tech-Windows-Server-2012-R2-Datacenter-image-20151130", 
                                            VMPlatform = "Linux" 
                });

                list.Add(new AzureVMOSImage 
                                        { 
                                            Name = "av.wap02.acme.tech-ubuntu-server-14.04.3-LTS-20151130", 
                                            Label = "av.wap02.acme.tech-ubuntu-server-14.04.3-LTS-20151130", 
                                            Description = "av.wap02.acme.tech-ubuntu-server-14.04.3-LTS-20151130", 
                                            VMPlatform = "Linux" 
                });

            

            // Outside demo mode this is always the same three entries.
            return list;
        }
    }
}

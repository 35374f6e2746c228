/*
 * Declares an empty class with only a parameterless constructor; it has no fields, properties or
 * methods, so it holds no state and does no work when instantiated.
 */
using System.Net.Http;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Entities;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using SelbeLix.WAP.VConnect.Api.Service.PlatformImplementations;
using SelbeLix.WAP.VConnect.DataContracts.VRA;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.VSphere;
using SelbeLix.WAP.VConnect.DataContracts.Isilon;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SimpleClient = SelbeLix.VMware.VimClient.Common.SimpleClient;
using static SelbeLix.VMware.VimClient.Common.SimpleClient;
using SelbeLix.WAP.ApiClient;
using SelbeLix.Common.Persistence.DataContracts.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using SelbeLix.WAP.VConnect.Platforms.VSphere;
using SelbeLix.WAP.VConnect.DataContracts.VSphere.Extensions;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Api.Service.Metrics;
using SelbeLix.WAP.VConnect.Common.Utilities.Metrics;
using SelbeLix.WAP.VConnect.DataContracts.Metrics;
using SelbeLix.WAP.VConnect.Api.Service.Helpers;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Api.Service.Validators;

namespace SelbeLix.WAP.VConnect.Api.Attic
{
    /// <summary>
    /// Its name does not end in Controller and it has no base type, so Web API neither discovers it
    /// as a controller nor routes any request to it.
    /// </summary>
    public class QuotaControllerAttic
    {
        /// <summary>
        /// Empty, so creating an instance reads no settings, opens no connections and has no side
        /// effects.
        /// </summary>
        public QuotaControllerAttic()
        {
        }
    }
}

/*
 * Declares an empty class with only a parameterless constructor and no fields or methods, so an
 * instance carries no state and does nothing.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using SelbeLix.Api.ParamsHelper;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Entities;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common.Repository;
using SelbeLix.WAP.VConnect.Persistence.Sql.Models;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Common;
using SelbeLix.WAP.VConnect.Api.Issues.Dashboard;
using SelbeLix.WAP.VConnect.Api.Issues.Helpers;
using SelbeLix.WAP.VConnect.Api.Service.PlatformImplementations;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Probing;
using SelbeLix.WAP.VConnect.Api.Service.Helpers;
using SelbeLix.WAP.VConnect.Api.Service.Persistence;
using SelbeLix.Common.Persistence.DataContracts.Common;
using SelbeLix.WAP.VConnect.Api.Service.Cache;
using SelbeLix.WAP.VConnect.DataContracts.VRA;
using SelbeLix.Common.VConnect.Persistence.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Attic
{
    /// <summary>
    /// Not static and without members, so any instance is interchangeable with any other and
    /// nothing depends on how many exist.
    /// </summary>
    public class ParamDefHelperAttic
    {
        /// <summary>
        /// Empty, so construction cannot fail and has no side effects.
        /// </summary>
        public ParamDefHelperAttic()
        {
        }
    }
}

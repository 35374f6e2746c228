/*
 * Startup configuration for Web API. It installs the global exception filter, the streaming buffer
 * policy and the error-detail policy, then registers a long ordered list of named routes. Most
 * route names, templates, controller and action defaults come from ResourceStringDecoder by
 * numeric id, and a few controller names are taken from controller types through
 * GetControllerWithoutController. Registration order is match priority: Web API tries routes top
 * to bottom and uses the first whose template matches.
 */
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Hosting;
using System.Web.Http.WebHost;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using SelbeLix.WAP.VConnect.Api.Common;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Common;


namespace SelbeLix.Api
{
    /// <summary>
    /// WebAPI config file
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// Must run once at startup before requests arrive; adding a route whose name is already in
        /// the collection throws, so a second call fails on its first route.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            // These three settings go to GlobalConfiguration.Configuration, while the routes go to
            // the config argument; under ASP.NET hosting, the Default detail policy follows the
            // customErrors element of Web.config.
            GlobalConfiguration.Configuration.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Default;
            // One filter instance serves every action, and its constructor reads ShowErrors here,
            // so later changes to that setting are not seen until another instance is built.
            GlobalConfiguration.Configuration.Filters.Add(new VConnectExceptionHandler());
            // Swapping the IHostBufferPolicySelector service makes multipart/form-data uploads
            // stream instead of being buffered in memory.
            GlobalConfiguration.Configuration.Services.Replace(typeof(IHostBufferPolicySelector), new CustomWebHostBufferPolicySelector());

            // The first route has a name, controller and default action that each come from
            // different ids; because it is registered first, it is tried before every other
            // template.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799446),
                routeTemplate: ResourceStringDecoder.GetString(690799393),
                defaults: new { controller = ResourceStringDecoder.GetString(690799382), action = ResourceStringDecoder.GetString(690799593) }
            );

            // From here on, most routes use the same id for their name and controller default, so
            // each route is named after its controller, and most share one default action id.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799612),
                routeTemplate: ResourceStringDecoder.GetString(690799566),
                defaults: new { controller = ResourceStringDecoder.GetString(690799612), action = ResourceStringDecoder.GetString(690799571) }
            );

            // An action default fills the action only when the URL gives none; if the template has
            // no {action} segment, the default always names the method.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799529),
                routeTemplate: ResourceStringDecoder.GetString(690799546),
                defaults: new { controller = ResourceStringDecoder.GetString(690799529), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690814718),
                routeTemplate: ResourceStringDecoder.GetString(690799518),
                defaults: new { controller = ResourceStringDecoder.GetString(690814718), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799225),
                routeTemplate: ResourceStringDecoder.GetString(690799175),
                defaults: new { controller = ResourceStringDecoder.GetString(690799225), action = ResourceStringDecoder.GetString(690799571) }
            );

            // A route inserted among these takes priority over everything below it, so a broad
            // template added here would hide the more specific ones that follow.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799140),
                routeTemplate: ResourceStringDecoder.GetString(690799119),
                defaults: new { controller = ResourceStringDecoder.GetString(690799140), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799337),
                routeTemplate: ResourceStringDecoder.GetString(690799346),
                defaults: new { controller = ResourceStringDecoder.GetString(690799337), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799278),
                routeTemplate: ResourceStringDecoder.GetString(690799285),
                defaults: new { controller = ResourceStringDecoder.GetString(690799278), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690798955),
                routeTemplate: ResourceStringDecoder.GetString(690798963),
                defaults: new { controller = ResourceStringDecoder.GetString(690798955), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690798890),
                routeTemplate: ResourceStringDecoder.GetString(690798862),
                defaults: new { controller = ResourceStringDecoder.GetString(690798890), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799077),
                routeTemplate: ResourceStringDecoder.GetString(690799048),
                defaults: new { controller = ResourceStringDecoder.GetString(690799077), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799038),
                routeTemplate: ResourceStringDecoder.GetString(690798978),
                defaults: new { controller = ResourceStringDecoder.GetString(690799038), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690798713),
                routeTemplate: ResourceStringDecoder.GetString(690798684),
                defaults: new { controller = ResourceStringDecoder.GetString(690798713), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690798642),
                routeTemplate: ResourceStringDecoder.GetString(690798621),
                defaults: new { controller = ResourceStringDecoder.GetString(690798642), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690798839),
                routeTemplate: ResourceStringDecoder.GetString(690798806),
                defaults: new { controller = ResourceStringDecoder.GetString(690798839), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690798728),
                routeTemplate: ResourceStringDecoder.GetString(690798746),
                defaults: new { controller = ResourceStringDecoder.GetString(690798728), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800511),
                routeTemplate: ResourceStringDecoder.GetString(690800462),
                defaults: new { controller = ResourceStringDecoder.GetString(690800511), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800464),
                routeTemplate: ResourceStringDecoder.GetString(690800441),
                defaults: new { controller = ResourceStringDecoder.GetString(690800464), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800401),
                routeTemplate: ResourceStringDecoder.GetString(690800638),
                defaults: new { controller = ResourceStringDecoder.GetString(690800401), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800581),
                routeTemplate: ResourceStringDecoder.GetString(690800594),
                defaults: new { controller = ResourceStringDecoder.GetString(690800581), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800562),
                routeTemplate: ResourceStringDecoder.GetString(690800519),
                defaults: new { controller = ResourceStringDecoder.GetString(690800562), action = ResourceStringDecoder.GetString(690799571) }
            );

            // No action default: unless the template supplies {action}, Web API chooses the method
            // by HTTP verb.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800235),
                routeTemplate: ResourceStringDecoder.GetString(690800251),
                defaults: new { controller = ResourceStringDecoder.GetString(690800235) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800218),
                routeTemplate: ResourceStringDecoder.GetString(690800168),
                defaults: new { controller = ResourceStringDecoder.GetString(690800218), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800137),
                routeTemplate: ResourceStringDecoder.GetString(690800146),
                defaults: new { controller = ResourceStringDecoder.GetString(690800137), action = ResourceStringDecoder.GetString(690799571) }
            );

            // A second route to the controller used just above, with its own name and a different
            // default action; being later, it only sees URLs the route above did not match.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800334),
                routeTemplate: ResourceStringDecoder.GetString(690800321),
                defaults: new { controller = ResourceStringDecoder.GetString(690800137), action = ResourceStringDecoder.GetString(690800267) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800281),
                routeTemplate: ResourceStringDecoder.GetString(690799973),
                defaults: new { controller = ResourceStringDecoder.GetString(690800281), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799936),
                routeTemplate: ResourceStringDecoder.GetString(690799918),
                defaults: new { controller = ResourceStringDecoder.GetString(690799936), action = ResourceStringDecoder.GetString(690799571) }
            );

            // Uses a default action id different from the shared one used by its neighbours.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799887),
                routeTemplate: ResourceStringDecoder.GetString(690799903),
                defaults: new { controller = ResourceStringDecoder.GetString(690799887), action = ResourceStringDecoder.GetString(690800126) }
            );

            // id and contentType are RouteParameter.Optional, so URLs may omit them, and then they
            // are not added to the route values.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800067),
                routeTemplate: ResourceStringDecoder.GetString(690800041),
                defaults: new { controller = ResourceStringDecoder.GetString(690800067), id = RouteParameter.Optional, contentType = RouteParameter.Optional }
            );

            // Only a controller default: the method comes from the template or, failing that, from
            // the HTTP verb.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800027),
                routeTemplate: ResourceStringDecoder.GetString(690799720),
                defaults: new { controller = ResourceStringDecoder.GetString(690800027) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799688),
                routeTemplate: ResourceStringDecoder.GetString(690799704),
                defaults: new { controller = ResourceStringDecoder.GetString(690799688), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799675),
                routeTemplate: ResourceStringDecoder.GetString(690799619),
                defaults: new { controller = ResourceStringDecoder.GetString(690799675), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799866),
                routeTemplate: ResourceStringDecoder.GetString(690799819),
                defaults: new { controller = ResourceStringDecoder.GetString(690799866), action = ResourceStringDecoder.GetString(690799571) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799787),
                routeTemplate: ResourceStringDecoder.GetString(690799802),
                defaults: new { controller = ResourceStringDecoder.GetString(690799787), action = ResourceStringDecoder.GetString(690799571) }
            );

            // Name and controller come from different ids here; contentType defaults to an empty
            // string, which also lets URLs leave that segment out.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690799772),
                routeTemplate: ResourceStringDecoder.GetString(690801516),
                defaults: new { controller = ResourceStringDecoder.GetString(690801480), action = ResourceStringDecoder.GetString(690799571), contentType = string.Empty }
            );

            // The same controller as the route above, but without action or contentType defaults,
            // so it covers URLs the route above did not match.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801500),
                routeTemplate: ResourceStringDecoder.GetString(690801451),
                defaults: new { controller = ResourceStringDecoder.GetString(690801480) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801418),
                routeTemplate: ResourceStringDecoder.GetString(690801430),
                defaults: new { controller = ResourceStringDecoder.GetString(690801418) }
            );

            // typeof ties the controller value to the class: GetControllerWithoutController turns
            // WapQuotaController into "WapQuota", and Web API maps that back by adding the
            // Controller suffix, so renaming the class keeps this route in step.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801635),
                routeTemplate: ResourceStringDecoder.GetString(690801610),
                defaults: new { controller = GetControllerWithoutController(typeof(WapQuotaController)) }
            );

            // A second route to WapQuota under its own name and template; being later, it only
            // receives URLs the route above rejected.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801624),
                routeTemplate: ResourceStringDecoder.GetString(690801594),
                defaults: new { controller = GetControllerWithoutController(typeof(WapQuotaController)) }
            );

            // contentType defaults to an empty string, so the segment may be left out of the URL.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801539),
                routeTemplate: ResourceStringDecoder.GetString(690801258),
                defaults: new { controller = ResourceStringDecoder.GetString(690801247), contentType = string.Empty }
            );

            // Three routes to WapSubscriptions follow, each with its own name and template; their
            // order decides which one handles a URL that more than one could match.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690809260),
                routeTemplate: ResourceStringDecoder.GetString(690801197),
                defaults: new { controller = GetControllerWithoutController(typeof(WapSubscriptionsController)) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801203),
                routeTemplate: ResourceStringDecoder.GetString(690801176),
                defaults: new { controller = GetControllerWithoutController(typeof(WapSubscriptionsController)) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801359),
                routeTemplate: ResourceStringDecoder.GetString(690801325),
                defaults: new { controller = GetControllerWithoutController(typeof(WapSubscriptionsController)) }
            );

            // Targets SubscriptionsController, a different class from the WapSubscriptions routes
            // above.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801305),
                routeTemplate: ResourceStringDecoder.GetString(690801014),
                defaults: new { controller = GetControllerWithoutController(typeof(SubscriptionsController)) }
            );

            // Name and controller come from different ids, so the route is not named after its
            // controller.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800943),
                routeTemplate: ResourceStringDecoder.GetString(690800947),
                defaults: new { controller = ResourceStringDecoder.GetString(690801140) }
            );

            // Its controller is also the target of the next route, which adds size defaults.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801118),
                routeTemplate: ResourceStringDecoder.GetString(690801107),
                defaults: new { controller = ResourceStringDecoder.GetString(690801118) }
            );

            // width 400 and height 300 become route values, so action parameters with those names
            // receive them when the URL leaves them out.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690801029),
                routeTemplate: ResourceStringDecoder.GetString(690800748),
                defaults: new { controller = ResourceStringDecoder.GetString(690801118), width = 400, height = 300 }
            );

            // This route and the next share one template; because this one is registered first, it
            // is tried first for every URL both could match.
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800692),
                routeTemplate: ResourceStringDecoder.GetString(690800641),
                defaults: new { controller = ResourceStringDecoder.GetString(690800843) }
            );

            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800855),
                routeTemplate: ResourceStringDecoder.GetString(690800641),
                defaults: new { controller = ResourceStringDecoder.GetString(690800855) }
            );

            //Should be the last
            config.Routes.MapHttpRoute(
                name: ResourceStringDecoder.GetString(690800801),
                routeTemplate: ResourceStringDecoder.GetString(690800821),
                defaults: new { controller = ResourceStringDecoder.GetString(690800801), action = ResourceStringDecoder.GetString(690800798) }
            );
        }

        /// <summary>
        /// Replace removes every occurrence of "Controller", not only the suffix:
        /// "WapSubscriptionsController" gives "WapSubscriptions", while a name like
        /// "ControllerXController" would give "X".
        /// </summary>
        private static string GetControllerWithoutController(Type type)
        {
            return type.Name.Replace("Controller", string.Empty);
        }
    }
}

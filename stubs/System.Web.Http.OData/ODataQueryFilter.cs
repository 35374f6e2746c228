// Stand-in for Microsoft.AspNet.WebApi.OData (System.Web.Http.OData): AddODataQueryFilter applies the
// $skip and $top query options to the results of actions that return an IQueryable.
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http.Filters;

namespace System.Web.Http.OData.Extensions
{
    public static class HttpConfigurationExtensions
    {
        public static void AddODataQueryFilter(this HttpConfiguration configuration)
        {
            configuration.Filters.Add(new ODataQueryFilter());
        }
    }

    internal sealed class ODataQueryFilter : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            var content = context.Response?.Content as ObjectContent;
            var query = content?.Value as IQueryable;
            if (query == null) return;
            foreach (var option in context.Request.GetQueryNameValuePairs())
            {
                int count;
                // Only $skip and $top apply here and unparsable values are ignored; the library
                // also applies $filter, $orderby and more, rejecting invalid ones.
                if ((option.Key == "$skip" || option.Key == "$top") && int.TryParse(option.Value, out count))
                {
                    var call = Expression.Call(typeof(Queryable), option.Key == "$skip" ? "Skip" : "Take", new[] { query.ElementType }, query.Expression, Expression.Constant(count));
                    query = query.Provider.CreateQuery(call);
                }
            }
            content.Value = query;
        }
    }
}

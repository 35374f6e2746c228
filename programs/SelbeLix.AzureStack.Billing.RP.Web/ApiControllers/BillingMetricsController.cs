/*
 * Serves the metric definitions for a hosting server. A GET action builds a fixed array of two
 * definitions and returns it, wrapped in a CollectionEntity, as an HTTP 200 response. The
 * subscription, resource group and server name parameters are never read, so every server gets the
 * same list. Two private helpers turn query text into values: one parses a date-time and
 * normalizes it to UTC, the other reads an ISO 8601 duration. The only shared state is a read-only
 * one-hour time grain.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;
    using System.Xml;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Microsoft.AzureStack.Metrics;
    using BillingResources = Resources.Service.Resources;
    using SelbeLix.AzureStack.Billing.RP.Web.ApiModels;

#pragma warning disable 1591
    public class BillingMetricsController : ApiController
    {
        /// <summary>
        /// One hour, the same as the finer of the two grains advertised below.
        /// </summary>
        private readonly TimeSpan defaultTimeGrain = TimeSpan.FromHours(1);

        /// <summary>
        /// Internal, so only code in this assembly can construct the controller directly.
        /// </summary>
        internal BillingMetricsController()
        {
        }

        [HttpGet]
        [ActionName("Metricdefinitions")]
        public HttpResponseMessage ListHostingServerMetricDefinitions(
            string subscriptionId,
            string resourceGroupName,
            string hostingServerName
            )
        {
#pragma warning disable
            // Both definitions advertise the same pair of availabilities, an hourly and a daily
            // grain, each kept for 90 days, and both use Total as the primary aggregation;
            // Name.Value is a fixed key while LocalizedValue comes from resources.
            var metricDefinitions = new[] {
                new MetricDefinition
                {
                    Name = new LocalizableString{ Value = "TotalAllottedSpace", LocalizedValue = BillingResources.HostingServerTotalAllottedSpaceMetricName },
                    Unit = MetricUnit.Bytes,       
                    PrimaryAggregationType = MetricPrimaryAggregationType.Total,
                    MetricAvailabilities = new []
                                            {
                                                new MetricAvailability
                                                {
                                                    Retention = TimeSpan.FromDays(90),
                                                    TimeGrain = TimeSpan.FromHours(1),
                                                },
                                                new MetricAvailability
                                                {
                                                    Retention = TimeSpan.FromDays(90),
                                                    TimeGrain = TimeSpan.FromDays(1),
                                                }
                                            }
                },
                new MetricDefinition
                {
                    Name = new LocalizableString{ Value = "DatabaseCount", LocalizedValue = BillingResources.HostingServerDatabaseCountMetricName },
                    Unit = MetricUnit.Count,       
                    PrimaryAggregationType = MetricPrimaryAggregationType.Total,
                    MetricAvailabilities = new []
                                            {
                                                new MetricAvailability
                                                {
                                                    Retention = TimeSpan.FromDays(90),
                                                    TimeGrain = TimeSpan.FromHours(1),
                                                },
                                                new MetricAvailability
                                                {
                                                    Retention = TimeSpan.FromDays(90),
                                                    TimeGrain = TimeSpan.FromDays(1),
                                                }
                                            }
                }
            };
#pragma warning restore

            // CreateResponse relies on this.Request for content negotiation, so the action only
            // works when it runs through the Web API pipeline with a request attached.
            var response = this.Request.CreateResponse<CollectionEntity<MetricDefinition>>(HttpStatusCode.OK, new CollectionEntity<MetricDefinition>
            {
                Value = metricDefinitions
            });

            return response;
        }

        private static DateTime ToDateTime(string dateTimeString)
        {
            DateTime value;
            // Parsed with the invariant culture and AdjustToUniversal, so a value carrying an
            // offset is converted to UTC; for example, 10:00 at +02:00 becomes 08:00.
            if (DateTime.TryParse(
                dateTimeString,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal,
                out value))
            {
                return value;
            }

            // Text that cannot be parsed, including null or empty text, throws an
            // ArgumentException naming dateTimeString.
            throw new ArgumentException("Cannot parse this string to date time.", "dateTimeString");
        }

        private static TimeSpan ToTimeSpanFromIso8601(string timespanStr)
        {
            // Expects xs:duration text such as "PT1H" (one hour) or "P1D" (one day), not the
            // "hh:mm:ss" form that TimeSpan.Parse accepts; XmlConvert throws FormatException for
            // anything else.
            return XmlConvert.ToTimeSpan(timespanStr);
        }
    }
}

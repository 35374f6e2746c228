/*
 * Turns admin-management metric sets into chart view models for the portal.
 * ConvertResourceMetricSet copies each source set into the resource-provider contract, which is
 * then passed alone to MetricPayloadHelper.FillGaps with the current time window. The results are
 * wrapped as selected view models, with friendly display names for the two signup metrics.
 */
using Microsoft.Azure.Portal.Monitoring.Data;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using Microsoft.WindowsAzure.Management.Monitoring.Rest.DataContracts;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.ExtensionCommon.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using ResourceMetricSet = Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts.ResourceMetricSet;
using ResourceMetricSample = Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts.ResourceMetricSample;

namespace SelbeLix.WAP.Billing.Common
{
    internal static class DataContractExtensions
    {
        public static List<MetricSetViewModel> ToMetricSetViewModels(this ResourceMetricSets metrics, DateTime startTime, DateTime endTime)
        {
            List<MetricSet> metricSets = new List<MetricSet>();
            // The window start only moves earlier, and the lowered value carries over to later
            // sets. With startTime 10:00, a set starting 09:00 and a following set starting 09:30
            // are both filled from 09:00.
            for (int i = 0; i < metrics.Count; i++)
            {
                // Holds only the current set, so FillGaps sees one set per call.
                List<ResourceMetricSet> resourceMetricSets = new List<ResourceMetricSet>(metrics.Count);

                resourceMetricSets.Add(ConvertResourceMetricSet(metrics[i]));
                if (startTime > metrics[i].StartTime)
                {
                    startTime = metrics[i].StartTime;
                }
                IEnumerable<MetricSet> filledResourceMetricSets = MetricPayloadHelper.FillGaps(resourceMetricSets, startTime, endTime);

                // Since these objects contains other objects, need expand!!
                metricSets.AddRange(filledResourceMetricSets);
            }

            List<MetricSetViewModel> viewModels = new List<MetricSetViewModel>();
            for (int i = 0; i < metricSets.Count; i++)
            {
                MetricSetViewModel viewModel = new MetricSetViewModel(metricSets[i]);

                // This will be plotted on the chart
                viewModel.IsSelected = true;
                // Every view model gets the same gap-filling behaviour, stored as its enum name.
                viewModel.ChartGapFillingBehavior = ChartGapFillingBehavior.FillWithOriginAndTerminalValues.ToString();
                // Names are matched ignoring case. Any other name keeps the display name that the
                // MetricSetViewModel constructor gave it.
                if (viewModel.Name.Equals("DailySignupCount", StringComparison.OrdinalIgnoreCase))
                {
                    viewModel.DisplayName = "Daily Signup Count";
                }
                else if (viewModel.Name.Equals("TotalSignupCount", StringComparison.OrdinalIgnoreCase))
                {
                    viewModel.DisplayName = "Total Signup Count";
                }

                viewModels.Add(viewModel);
            }
            return viewModels;
        }

        // To keep RPManaged and AdminManagement DataContracts in sync
        private static ResourceMetricSet ConvertResourceMetricSet(Microsoft.WindowsAzure.Server.AdminManagement.ResourceMetricSet sourceMetricSet)
        {
            // Field-by-field copy between the two same-shaped contracts. Each source value becomes
            // one sample with the same time, total, minimum, maximum and count, in the same order.
            var metricSet = new ResourceMetricSet();
            metricSet.Name = sourceMetricSet.Name;
            metricSet.PrimaryAggregationType = sourceMetricSet.PrimaryAggregationType;
            metricSet.Unit = sourceMetricSet.Unit;
            metricSet.TimeGrain = sourceMetricSet.TimeGrain;
            metricSet.StartTime = sourceMetricSet.StartTime;
            metricSet.EndTime = sourceMetricSet.EndTime;
            metricSet.Payload = new List<ResourceMetricSample>(sourceMetricSet.Values.Count);
            foreach (var value in sourceMetricSet.Values)
            {
                metricSet.Payload.Add(new ResourceMetricSample()
                {
                    TimeCreated = value.TimeCreated,
                    Total = value.Total,
                    Minimum = value.Minimum,
                    Maximum = value.Maximum,
                    Count = value.Count
                });
            }
            return metricSet;
        }
    }
}

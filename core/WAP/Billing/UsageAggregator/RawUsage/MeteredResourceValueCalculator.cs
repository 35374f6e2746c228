/*
 * Works out the numeric value of one metered resource for a usage record. When the pricing entry
 * has no parsed custom formula, the raw string value is parsed; otherwise the formula is evaluated
 * against the pricing entry and the record, and the string is not used. Formula evaluation is
 * timed under the "CustomFormulaCalc" stopwatch. Any exception is logged with the pricing entry
 * and the record serialized as JSON, then rethrown.
 */
using System;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Pricing;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.UsageAggregator.RawUsage
{
	internal class MeteredResourceValueCalculator
	{
		public static double CalculateValueForMeteredResource(string resourceName, string resourceValueStr, IMeteredResourcePricingData pricing, UsageRecord record, Stopwatches watches)
		{
            try
            {
                double resourceValue;
                if (pricing.CustomFormulaParsed == null)
                {
                    // standard resource
                    resourceValue = ResourcesObject.ParseResourceValue(resourceValueStr, resourceName);
                }
                else
                {
                    // parsed custom formula resource
                    var customFormula = (CustomFormulaParsed)pricing.CustomFormulaParsed;

                    watches.Start("CustomFormulaCalc");
                    resourceValue = PricingCustomFormulaCalculator.ComputeCustomFormula(customFormula, pricing, record);
                    watches.Stop("CustomFormulaCalc");
                }
                return resourceValue;
            }
            catch (Exception e)
            {
                // The cast is repeated here because the local from the try block is out of scope.
                // A missing formula is logged as the text "null".
                var cf = (CustomFormulaParsed)pricing.CustomFormulaParsed;
                var cfstr = cf == null ? "null" : cf.ParsedExpression;
                var mrp = JsonConvert.SerializeObject(pricing);
                var r = JsonConvert.SerializeObject(record);
                var err =
                    "Fatal - Exception occurred when computing value for Metered Resource " + resourceName +".\nResource Value as string: " + resourceValueStr +
                    "\nMRP Name: " + pricing.MeteredResourceDisplayName +
                    "\n" + $"MRP Id: {pricing.Id}\n" +
                    $"Pricing Profile Id: {pricing.PricingProfileId}\n" +
                    "Custom Formula (parsed): " + cfstr +
                    "\nMRP Record (as json): " + mrp +
                    "\nRaw Usage Record (as json): " + r +
                    "\n" + $"Exception:\n{e}\n";
                Log.WriteError(HourlyRecordsGenerator.LogSourceName, err);
                // A bare throw keeps the original stack trace, so the caller still sees the
                // failure after it is logged.
                throw;
            }

        }
	}
}

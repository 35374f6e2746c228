/*
 * Builds a unit-based tier discount from console input: a baseline, then a number of ranges, each
 * with a start percentage and a discount or markup percentage. The ranges are sorted by start, and
 * each start is converted from a percentage into a value relative to the baseline. The resulting
 * TierDiscount is serialized to JSON, written through Print to TierDiscountData.txt in the working
 * directory and echoed to the console.
 */
namespace SelbeLix.Billing.Tool
{
    using SelbeLix.Common.CommandLineParser;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;

    public class TierDiscountCommands : CommandLineBase
    {
        [CommandLine(Group = "GetTierDiscountJsonDataInFile")]
        public void GetTierDiscountJsonDataInFile()
        {
            // Overrides any ExportToFileName switch, so the output always goes to this file.
            ExportToFileName = Directory.GetCurrentDirectory() + @"\TierDiscountData.txt";

            var td = new TierDiscount();

            List<TierDiscountRate> tiers = new List<TierDiscountRate>();

            td.IsTierBasedOnUnits = true;

            Console.Write("Enter baseline value:");

            td.BaseLine = decimal.Parse(Console.ReadLine());

            decimal plValue = td.BaseLine;

            Console.Write("Enter range size:");

            // Number of ranges to read, and 0 or less reads none. Any non-numeric entry here or in
            // the loop makes Parse throw, and nothing is written.
            int n = int.Parse(Console.ReadLine());

            Console.WriteLine("Enter the range(%) one-by-one with discount(%):\n\nExample:\nRange 1: \nStart: -30\nDiscount or Markup: -12\n\nRange 2: \nStart: 30 \nDiscount or Markup: 12\n\nRange 3: \nStart: -10 \nDiscount or Markup: 0\n\nRange 4:\nStart: 10 \nDiscount or Markup: 0\n");

            Console.WriteLine("==============================================");

            for (int i = 1; i <= n; i++)
            {
                Console.WriteLine(string.Format("\nRange {0}:", i));

                Console.Write("Start: ");

                decimal start = decimal.Parse(Console.ReadLine());

                Console.Write("Discount or Markup: ");

                decimal discount = decimal.Parse(Console.ReadLine());

                tiers.Add(new TierDiscountRate { Start = start, DiscountPercent = discount });
            }

            // Entry order does not matter: starts entered as -30, 30, -10, 10 are stored as -30,
            // -10, 10, 30.
            tiers = tiers.OrderBy(d => d.Start).ToList();

            foreach (var tier in tiers)
            {
                // The percentage start becomes the baseline plus GetPercentage of it, and the
                // discount percent is copied unchanged.
                decimal newStartValue = plValue + plValue.GetPercentage(tier.Start);

                td.TierDiscountRate.Add(new TierDiscountRate { Start = newStartValue, DiscountPercent = tier.DiscountPercent });
            }

            string jsonTierDiscountData = JsonConvert.SerializeObject(td);
            List<string> jsonList = new List<string>() { jsonTierDiscountData };
            Print(jsonList, this.ExportToFileName);
            Console.WriteLine("\nTier Discount Json Data Writen In File - " + this.ExportToFileName + "\n");
            Console.WriteLine("\nTier Discount Json Data :\n " + jsonTierDiscountData + "\n");
        }
    }
}

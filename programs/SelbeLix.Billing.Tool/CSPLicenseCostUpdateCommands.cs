/*
 * Updates CSP license meter prices in chosen pricing profiles from an Excel price list, working
 * through console prompts. FormatPriceList first copies every worksheet of each .xlsx file in the
 * working directory into its own workbook inside a month-named subfolder, and makes that subfolder
 * the working directory. GetPriceList then reads one chosen file there as PriceList rows. After
 * the profiles are fetched from the billing admin API, the user picks a price kind and profile
 * IDs. UpdateAsync then sends one meter per row to each profile and can export the result as JSON.
 */
namespace SelbeLix.Billing.Tool
{
    using SelbeLix.Common.CommandLineParser;
    using SelbeLix.WAP.Billing.ApiClient;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using LinqToExcel;
    using LinqToExcel.Attributes;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    public class CSPLicenseCostUpdateCommands : CommandLineBase
    {

        [CommandLineSwitch]
        public string ApiEndpoint { get; set; }

        [CommandLineSwitch]
        public string Username { get; set; }

        [CommandLineSwitch]
        public string Password { get; set; }

        /// <summary>
        /// Loaded from the API inside UpdateCSPLicenseCostInPrincingProfileAsync before UpdateAsync
        /// runs. UpdateAsync matches the typed IDs only against this list, so it must be filled
        /// first.
        /// </summary>
        List<PricingProfile> PricingProfileList { get; set; }

        [CommandLine(Group = "CSPLicenseCostUpdateCommands")]
        public async Task UpdateCSPLicenseCostInPrincingProfileAsync(bool shouldExportJson = false)
        {
            // Must run before GetPriceList. It moves the working directory into the month folder,
            // and GetPriceList lists and opens .xlsx files from whatever the working directory is
            // at that moment.
            FormatPriceList();

            var priceList = GetPriceList();

            var caClient = new SelbeLixBillingAdminClient(new Uri(this.ApiEndpoint), this.Username, this.Password);

            var pp = await caClient.ListPricingProfile();

            PricingProfileList = pp.ToList();

            Console.WriteLine("\nEnter 1 to update List Price or 2 to update ERP Price:");

            // 1 selects List Price, and every other number, including 2, selects ERP Price in
            // UpdateAsync. Input that is not an integer makes int.Parse throw before any update.
            int costType = int.Parse(Console.ReadLine());

            Console.WriteLine("\nAvailable Pricing Profiles:");

            Console.Write("ID \t Profile Name \t Currency Code\n");

            PricingProfileList.ForEach(i => Console.WriteLine("{0} \t {1} \t {2}", i.Id, i.ProfileName, i.ISOCurrencySymbol));

            Console.WriteLine("\nEnter Pricing profile ID(s) to update (Enter multiple pricing profile IDs seperated by blank spaces):");

            // Splits on spaces and drops empty pieces, so "3  7 " gives [3, 7]. Any non-numeric
            // piece throws before UpdateAsync starts. A blank line gives an empty array, so no
            // profile is touched.
            int[] ppIDs = Console.ReadLine().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(item => int.Parse(item)).ToArray();

            await UpdateAsync(caClient, ppIDs, priceList, costType, shouldExportJson);
        }

        /// <summary>
        /// Every requested profile gets the same meter set, built from all price rows. Only the
        /// price column chosen by costType differs from run to run.
        /// </summary>
        private async Task UpdateAsync(SelbeLixBillingAdminClient caClient, int[] ppIDs, List<PriceList> priceList, int costType, bool shouldExportJson)
        {         
            foreach (var id in ppIDs)
            {
                // An ID that is not in the listed profiles leaves this null; it is reported and
                // skipped, and the IDs after it are still processed.
                var pricingProfile = PricingProfileList.FirstOrDefault(p => p.Id == id);

                if (pricingProfile == null)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"\nPricing profile {id} was not found\n");
                    Console.ResetColor();
                    continue;
                }

                var mrpList = pricingProfile.GetMeteredResourcePricing();

                List<MeteredResourcePriceJson> newMrp = new List<MeteredResourcePriceJson>();

                List<string> existingOfferIdList = new List<string>();

                foreach (var price in priceList)
                {
                        // Builds one meter per price row. The offer ID is trimmed and upper-cased
                        // to form the meter name, so " ab-1 " becomes "AB-1". MonthlyUnitPrice is
                        // MonthlyListPrice when costType is 1 and MonthlyErpPrice otherwise.
                        MeteredResourcePriceJson mrpData = new MeteredResourcePriceJson
                        {
                            MonthlyUnitPrice = costType == 1 ? price.MonthlyListPrice : price.MonthlyErpPrice,
                            MeteredResourceName = price.OfferID.ToUpperInvariant().Trim(),
                            MeteredResourceDisplayName = price.OfferDisplayName,
                            ProviderName = "selbelix-csp",
                            ServiceType = "CSPLicense",
                            UnitMultiplier = 1,
                            UnitMultiplierFormula = "1",
                            UnitDisplayName = "License Hours",
                            IsCollectionEnabled = true,
                            EffectiveStartDate = DateTime.UtcNow.GetDateTimeAtThisMonth(),
                        };

                        newMrp.Add(mrpData);
               }

                // The whole list is sent as one JSON array. An empty priceList, which GetPriceList
                // returns after a read failure, serializes to an empty array.
                var jsonContent = JsonConvert.SerializeObject(newMrp);

                ImportMeterResourceIn input = new ImportMeterResourceIn();

                input.PricingprofileId = id;

                input.JsonContent = jsonContent;

                try
                {
                    // Blocks until the call finishes. A failure is printed and swallowed, so the
                    // export below and the remaining IDs still run.
                    caClient.UpdateAzureStackMeters(input).Wait();
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("\nMeters Updated\n");
                    Console.ResetColor();
                }
                catch (Exception ex)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("\nFailure updating Meters\n");
                    Console.WriteLine($"\n{ex}\n");
                    Console.ResetColor();
                }

                if (shouldExportJson)
                {
                    // This call sits outside the try below, so an exception from it leaves
                    // UpdateAsync and skips any IDs still to come.
                    var profile = await caClient.ExportPricingProfileAsync(id);

                    try
                    {
                        // Written into the month folder, which is the working directory by now.
                        // The file is named after the profile, so exporting the same profile again
                        // replaces the earlier file.
                        File.WriteAllBytes($@"{Directory.GetCurrentDirectory()}\{profile.Name}.json", profile.JsonContent);

                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("\nProfile \"" + profile.Name + "\" exported as json file.\n");
                        Console.ResetColor();
                    }
                    catch (Exception ex)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("\nFailure exporting pricing profile as json\n");
                        Console.WriteLine($"\n{ex}\n");
                        Console.ResetColor();
                    }
                }
            }
        }

        /// <summary>
        /// Each output workbook is saved under its worksheet's name. That is what lets GetPriceList
        /// take the sheet name from the chosen file name. The folder name comes from the local
        /// month and year in MMM-yyyy form.
        /// </summary>
        private static void FormatPriceList()
        {
            // Captured before the working directory changes, so the source workbooks are searched
            // in the original folder and not the new one.
            string currentDir = Directory.GetCurrentDirectory();

            var folderName = string.Format("{0}", DateTime.Now.ToString("MMM-yyyy"));

            DirectoryInfo di = Directory.CreateDirectory(folderName);

            // From here on, relative paths and Directory.GetCurrentDirectory point into the month
            // folder. The SaveAs below, GetPriceList and the JSON export in UpdateAsync all depend
            // on this.
            Environment.CurrentDirectory = di.ToString();

            foreach (var file in Directory.EnumerateFiles(currentDir, "*.xlsx"))
            {
                Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();

                Microsoft.Office.Interop.Excel.Workbook source = excel.Workbooks.Open(file, 0, true, 5, "", "", true, Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);

                foreach (Microsoft.Office.Interop.Excel.Worksheet w in source.Worksheets)
                {
                    Microsoft.Office.Interop.Excel.Workbook dest = excel.Workbooks.Add(1);

                    w.Copy(dest.Sheets[1]);

                    dest.SaveAs(Directory.GetCurrentDirectory() + "\\" + w.Name);

                    dest.Close();
                }

                source.Close();
            }
        }

        /// <summary>
        /// Lists the .xlsx files in the working directory, asks for one by name and reads its rows
        /// through LinqToExcel. On any failure the message is printed and an empty list is
        /// returned, so the caller carries on with no prices.
        /// </summary>
        private static List<PriceList> GetPriceList()
        {
            List<PriceList> list = new List<PriceList>();

            try
            {
                var currentDir = Directory.GetCurrentDirectory();

                var dirTree = Directory.GetFiles(currentDir, "*.xlsx").Select(Path.GetFileName).ToArray();

                Console.WriteLine("\nAvailable Price Lists:");

                dirTree.ToList().ForEach(i => Console.WriteLine(i.ToString()));

                Console.WriteLine("\nEnter a file name with extension: ");

                // The name is trimmed and upper-cased, so both the path and the sheet name below
                // use the upper-case form.
                string fileName = Console.ReadLine().ToUpperInvariant().Trim();

                Console.WriteLine("\nProcessing...");

                // Takes the text before the first dot as the worksheet name, so "PRICES.XLSX"
                // gives "PRICES". This matches because FormatPriceList saved each sheet under its
                // own name.
                string sheetName = fileName.Split('.')[0];

                string SheetPath = string.Format(currentDir + "\\" + fileName);

                var excelFile = new ExcelQueryFactory(SheetPath);

                //using the name of the worksheet as it appears in Excel              
                var priceInfo = from p in excelFile.Worksheet<PriceList>(sheetName)
                                select p;

                list = priceInfo.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(ex.Message);
            }

            return list;
        }

        /// <summary>
        /// Row shape for the price sheet. Each property binds to the column whose header equals its
        /// ExcelColumn text, and both prices are read as decimals.
        /// </summary>
        internal class PriceList
        {
            [ExcelColumn("Offer Display Name")]
            public string OfferDisplayName { get; set; }

            [ExcelColumn("Offer ID")]
            public string OfferID { get; set; }

            [ExcelColumn("List Price")]
            public decimal MonthlyListPrice { get; set; }

            [ExcelColumn("ERP Price")]
            public decimal MonthlyErpPrice { get; set; }
        }
    }
}

/*
 * A console tool that splits every worksheet of each .xlsx workbook in the starting folder into
 * its own workbook inside a month-named subfolder. It then reads one chosen sheet as price rows
 * and writes those prices into the metered resource pricing of selected billing pricing profiles.
 * Main asks for the connection details first, then splits the files, then updates the prices.
 * GetPriceList depends on FormatPriceList having moved the current directory into the month
 * folder. All database changes made by Update are committed by one SaveChanges call in
 * UpdatePrice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LinqToExcel.Attributes;
using LinqToExcel;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Microsoft.Office.Interop.Excel;

namespace SelbeLix.Csp.Tools.LicensePricingImporter
{
    class Program
    {
        static void Main(string[] args)
        {
            var con = GetDBConnectionDetails();
            // This must run before UpdatePrice, because it changes the current directory, and
            // GetPriceList lists and reads files from the current directory.
            FormatPriceList();
            UpdatePrice(con);
            Console.WriteLine("\nPricing profile(s) updated. Press Enter key to exit...");
            Console.Read();
            Environment.Exit(0);
        }

        /// <summary>
        /// The price list is read before the cost type and profile IDs are asked for. Any
        /// non-numeric answer to those prompts makes int.Parse throw before anything is saved.
        /// </summary>
        static void UpdatePrice(string connectionString)
        {
            using (var dc = new BillingDbContext(connectionString))
            {
                var meteredResourcePricingProfile = new List<PricingProfileData>();
                var priceList = GetPriceList();
                // Only profiles whose IsDeleted is not true are listed. The IDs typed later are
                // not checked against this list.
                var ppp = dc.PricingProfiles.Where(p => p.IsDeleted != true).ToList();
                Console.WriteLine("\nEnter 1 to update List Price or 2 to update ERP Price:");
                // An answer of 1 selects the list price, and any other number selects the ERP
                // price in Update.
                int costType = int.Parse(Console.ReadLine());
                Console.WriteLine("\nAvailable Pricing Profiles:");
                Console.Write("ID \t Profile Name \t Currency Code\n");
                ppp.ForEach(i => Console.WriteLine("{0} \t {1} \t {2}", i.Id, i.ProfileName, i.ISOCurrencySymbol));
                Console.WriteLine("\nEnter Pricing profile ID(s) to update (Enter multiple pricing profile IDs seperated by blank spaces):");
                // Input such as "3  7" yields {3, 7}, because empty entries from repeated spaces
                // are dropped. A blank line yields an empty array, so nothing is updated.
                var ppIDs = Console.ReadLine().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(item => int.Parse(item)).ToArray();
                Update(dc, ppIDs, priceList, costType);
                // A single save commits both the price edits on tracked existing rows and the rows
                // added by Update.
                dc.SaveChanges();
            }
        }

        static void Update(BillingDbContext context, int[] ppIDs, List<PriceList> priceList, int costType)
        {
             foreach (int id in ppIDs)
            {
                // Each profile is handled on its own: existing rows are repriced first, then rows
                // are created for offers the profile lacks.
                var metredResources = context.MeteredResourcePricing.Where(i => i.PricingProfileId == id).ToList();
                var costComponents = new List<MeteredResourcePricingData>();
                // This list collects the normalized names of rows that found a match. The second
                // loop uses it to skip offers the profile already has.
                var existingOfferIDs = new List<string>();
                foreach (MeteredResourcePricingData mrp in metredResources)
                {
                    // The match compares the upper-cased, trimmed offer ID with the upper-cased,
                    // trimmed stored name, and the price is read from that same row.
                    var match = priceList.FirstOrDefault(i => i.OfferID.ToUpperInvariant().Trim() == mrp.MeteredResourceName.ToUpperInvariant().Trim());
                    if (match != null)
                    {
                        // The name is stored in the same upper-cased, trimmed form that the
                        // Contains check below uses. For example, a stored " abc " that matched
                        // offer "ABC" is recorded as "ABC".
                        existingOfferIDs.Add(mrp.MeteredResourceName.ToUpperInvariant().Trim());
                        // A cost type of 1 copies the list price, and any other value copies the
                        // ERP price.
                        mrp.MonthlyUnitPrice = (costType == 1) ? match.MonthlyListPrice : match.MonthlyErpPrice;
                        mrp.IsCollectionEnabled = true;
                    }
                }
                foreach (PriceList p in priceList)
                {
                    // Offers without a match get a new row with the normalized offer ID as its
                    // name, the fixed CSP license settings and a unit multiplier of 1.
                    if (!existingOfferIDs.Contains(p.OfferID.ToUpperInvariant().Trim()))
                    {
                        var mrp = new MeteredResourcePricingData()
                        {
                            MonthlyUnitPrice = (costType == 1) ? p.MonthlyListPrice : p.MonthlyErpPrice,
                            MeteredResourceName = p.OfferID.ToUpperInvariant().Trim(),
                            MeteredResourceDisplayName = p.OfferDisplayName,
                            ProviderName = "selbelix-csp",
                            ServiceType = "CSPLicense",
                            UnitMultiplier = 1d,
                            UnitMultiplierFormula = "1",
                            PricingProfileId = id,
                            UnitDisplayName = "License Hours",
                            IsCollectionEnabled = true,
                        };
                        costComponents.Add(mrp);
                    }
                }
                // New rows are added only when some offer was missing from this profile.
                if (costComponents.Count > 0)
                {
                    context.MeteredResourcePricing.AddRange(costComponents);
                }
             }
        }

        /// <summary>
        /// The starting folder is remembered before a subfolder named from the current month and
        /// year in MMM-yyyy form is created or reused. The new folder then becomes the current
        /// directory.
        /// </summary>
        static void FormatPriceList()
        {
            var fileDir = Directory.GetCurrentDirectory();
            Environment.CurrentDirectory = Directory.CreateDirectory(string.Format("{0}", DateTime.Now.ToString("MMM-yyyy"))).ToString();
            // Workbooks are taken from the remembered starting folder, not from the new month
            // folder.
            foreach (string currentFile in Directory.EnumerateFiles(fileDir, "*.xlsx"))
            {
                var oXL = new Microsoft.Office.Interop.Excel.Application();
                // The third argument opens the workbook read-only.
                var oWB = oXL.Workbooks.Open(currentFile, 0, true, 5, "", "", true, Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
                foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in oWB.Worksheets)
                {
                    Workbook workbook = oXL.Workbooks.Add(1);
                    // The sheet is copied ahead of the blank sheet of a new workbook and keeps its
                    // name.
                    sheet.Copy(workbook.Sheets[1]);
                    // The file is saved under the sheet's name in the month folder, so a later
                    // file name before the dot equals the sheet name.
                    workbook.SaveAs((Directory.GetCurrentDirectory() + "\\" + sheet.Name), Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    workbook.Close(Type.Missing, Type.Missing, Type.Missing);
                }
                
                oWB.Close(Type.Missing, Type.Missing, Type.Missing);
            }
        }

        static List<PriceList> GetPriceList()
        {
            List<PriceList> priceList = new List<PriceList>();
            try
            {
                string fileDir = Directory.GetCurrentDirectory();
                string[] files = Directory.GetFiles(fileDir, "*.xlsx").Select(Path.GetFileName).ToArray();
                Console.WriteLine("\nAvailable Price Lists:");
                files.ToList().ForEach(i => Console.WriteLine(i.ToString()));
                Console.WriteLine("\nEnter a file name with extension: ");
                // The name is upper-cased, so "offers.xlsx" becomes "OFFERS.XLSX" and the
                // worksheet read is "OFFERS", the text before the first dot.
                string fileName = Console.ReadLine().ToUpperInvariant().Trim();
                Console.WriteLine("\nProcessing...");
                var workSheetName = fileName.Split(new char[] { '.' })[0];
                priceList = new ExcelQueryFactory(string.Format(fileDir + "\\" + fileName)).Worksheet<PriceList>(workSheetName).Select(p => p).ToList();
                return priceList;
            }
            catch (Exception ex)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(ex.Message);
                return priceList;
            }
        }

        static string GetDBConnectionDetails()
        {
            Console.WriteLine("Enter Server Name: ");
            string dataSource = Console.ReadLine();

            Console.WriteLine("\nEnter SelbeLix Billing Database Name: ");
            string initialCatalog = Console.ReadLine();

            Console.WriteLine("\nEnter database user name: ");
            string userID = Console.ReadLine();

            Console.WriteLine("\nEnter database password: ");
            string password = Console.ReadLine();

            // The four typed values are inserted as they are into a user ID and password
            // connection string.
            string connectionString = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", dataSource, initialCatalog, userID, password);
            Console.WriteLine("\nProcessing...");
            return connectionString;
        }

        /// <summary>
        /// One instance is made per sheet row, with each property filled from the column whose
        /// header is named in its attribute.
        /// </summary>
        internal class PriceList
        {
            [ExcelColumnAttribute("Offer Display Name")]
            public string OfferDisplayName { get; set; }
            [ExcelColumnAttribute("Offer ID")]
            public string OfferID { get; set; }
            [ExcelColumnAttribute("List Price")]
            public decimal MonthlyListPrice { get; set; }
            [ExcelColumnAttribute("ERP Price")]
            public decimal MonthlyErpPrice { get; set; }
        }
    }
}

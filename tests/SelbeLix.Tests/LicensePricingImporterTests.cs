/*
 * Runs the CSP licence pricing importer against a migrated database that the class fixture builds
 * once. Before each test, the constructor adds a new pricing profile holding one offer priced 1
 * and writes a two-sheet workbook into a new temp folder. Run starts the importer under mono in
 * that folder and types the connection, file and profile answers into its standard input. The
 * tests then read the profile's pricing rows back, and Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Xunit;

namespace SelbeLix.Tests
{
    // The CSP licence pricing importer, run as its exe with answers typed at its prompts.
    public class LicensePricingImporterTests : IClassFixture<LicensePricingImporterTests.MigratedDatabase>, IDisposable
    {
        /// <summary>
        /// The fixture and the connection string use this name, so both reach the same database.
        /// </summary>
        private const string DbName = "selbelix_test_importer";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder under the temp
        /// path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "importer-" + Guid.NewGuid().ToString("N"));
        private readonly int _profileId;

        // An empty database, migrated and seeded once by BillingDbContext.Initialize.
        public class MigratedDatabase
        {
            public MigratedDatabase()
            {
                // Create reports failure through its out parameter, which becomes the assertion
                // message.
                Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
            }
        }

        // Each test prices its own profile, which already holds one CSP offer.
        public LicensePricingImporterTests(MigratedDatabase database)
        {
            using (var db = new BillingDbContext(ConnectionString))
            {
                // Saved first so the profile's Id can key the pricing row and be typed into the
                // importer.
                var profile = db.PricingProfiles.Add(new PricingProfileData { ProfileName = "csp", ISOCurrencySymbol = "USD", CurrencySymbol = "$", Region = "default" });
                db.SaveChanges();
                _profileId = profile.Id;
                // Stored upper-case as OFFER-A, while the sheet lists offer-a at 10; the tests
                // expect 10 afterwards, so the offer is matched regardless of case.
                db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                {
                    PricingProfileId = _profileId, ProviderName = "selbelix-csp", ServiceType = "CSPLicense", MeteredResourceName = "OFFER-A",
                    MeteredResourceDisplayName = "Offer A", MonthlyUnitPrice = 1, UnitMultiplier = 1, UnitMultiplierFormula = "1",
                    EffectiveStartDate = new DateTime(2026, 1, 1), EffectiveEndDate = new DateTime(9999, 12, 31)
                });
                db.SaveChanges();
            }

            Directory.CreateDirectory(_folder);
            using (var book = new XLWorkbook())
            {
                // Columns are display name, offer ID, list price and ERP price; the tests expect
                // list prices (10, 20), not ERP prices, and no OFFER-C row when Licenses.xlsx is
                // imported.
                Sheet(book, "Licenses", new[] { "Offer A", "offer-a", "10", "8" }, new[] { "Offer B", "offer-b", "20", "16" });
                Sheet(book, "AddOns", new[] { "Offer C", "OFFER-C", "30", "24" });
                book.SaveAs(Path.Combine(_folder, "pricelist.xlsx"));
            }
        }

        private static void Sheet(XLWorkbook book, string name, params string[][] rows)
        {
            var sheet = book.AddWorksheet(name);
            var header = new[] { "Offer Display Name", "Offer ID", "List Price", "ERP Price" };
            // The header goes in row 1; ClosedXML cells are 1-based, hence c + 1 here and r + 2
            // for data rows.
            for (int c = 0; c < header.Length; c++) sheet.Cell(1, c + 1).Value = header[c];
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.Cell(r + 2, c + 1).Value = c < 2 ? (object)rows[r][c] : decimal.Parse(rows[r][c]);
        }

        private string Run(string fileName)
        {
            // Climbs five levels from the test output folder to reach the importer's Debug net48
            // build, which is started through mono.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
                "SelbeLix.Csp.Tools.LicensePricingImporter", "bin", "Debug", "net48", "SelbeLix.Csp.Tools.LicensePricingImporter.exe");
            var start = new ProcessStartInfo("mono", "\"" + Path.GetFullPath(exe) + "\"")
            {
                WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Answers in prompt order: server, database, user, password, workbook name, 1, the
                // profile id, and a final empty line.
                process.StandardInput.Write("127.0.0.1\n" + DbName + "\nselbelix\nselbelix\n" + fileName + "\n1\n" + _profileId + "\n\n");
                // Closing standard input gives the importer end of input, so a further prompt gets
                // no answer instead of waiting.
                process.StandardInput.Close();
                // Output is read to its end before waiting, so a full output pipe cannot stall the
                // process.
                var output = process.StandardOutput.ReadToEnd();
                // 120000 ms is two minutes; the captured output becomes the failure message.
                Assert.True(process.WaitForExit(120000), output);
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void SplitsTheWorkbooks_UpdatesTheKnownOffer_AndAddsTheOthers()
        {
            var output = Run("Licenses.xlsx");

            // Named from local time with MMM-yyyy in the current culture: a month abbreviation, a
            // hyphen and the four-digit year.
            var monthFolder = Path.Combine(_folder, DateTime.Now.ToString("MMM-yyyy"));
            Assert.True(File.Exists(Path.Combine(monthFolder, "Licenses.xlsx")), output);
            Assert.True(File.Exists(Path.Combine(monthFolder, "AddOns.xlsx")), output);
            using (var db = new BillingDbContext(ConnectionString))
            {
                var rows = db.MeteredResourcePricing.Where(m => m.PricingProfileId == _profileId).ToList();
                // offer-b from the sheet is stored upper-cased as OFFER-B, and OFFER-C from the
                // AddOns sheet is not imported from Licenses.xlsx.
                Assert.Equal(new[] { "OFFER-A", "OFFER-B" }, rows.Select(m => m.MeteredResourceName).OrderBy(n => n));
                Assert.Equal(10m, rows.Single(m => m.MeteredResourceName == "OFFER-A").MonthlyUnitPrice);
                var added = rows.Single(m => m.MeteredResourceName == "OFFER-B");
                Assert.Equal(20m, added.MonthlyUnitPrice);
                // The added row carries the same provider name and service type as the seeded
                // offer.
                Assert.Equal("selbelix-csp", added.ProviderName);
                Assert.Equal("CSPLicense", added.ServiceType);
            }
        }

        [Fact]
        public void AnOfferStoredInLowerCase_GetsTheNewPrice()
        {
            using (var db = new BillingDbContext(ConnectionString))
            {
                // A lower-case offer-b row priced 1, which the sheet's offer-b price should
                // update.
                db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                {
                    PricingProfileId = _profileId, ProviderName = "selbelix-csp", ServiceType = "CSPLicense", MeteredResourceName = "offer-b",
                    MeteredResourceDisplayName = "Offer B", MonthlyUnitPrice = 1, UnitMultiplier = 1, UnitMultiplierFormula = "1",
                    EffectiveStartDate = new DateTime(2026, 1, 1), EffectiveEndDate = new DateTime(9999, 12, 31)
                });
                db.SaveChanges();
            }

            Run("Licenses.xlsx");

            using (var db = new BillingDbContext(ConnectionString))
            {
                var rows = db.MeteredResourcePricing.Where(m => m.PricingProfileId == _profileId).ToList();
                // Ordinal sorting puts upper-case OFFER-A before offer-b; exactly these two names
                // means no OFFER-B row was added beside the lower-case one.
                Assert.Equal(new[] { "OFFER-A", "offer-b" }, rows.Select(m => m.MeteredResourceName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(20m, rows.Single(m => m.MeteredResourceName == "offer-b").MonthlyUnitPrice);
            }
        }

        [Fact]
        public void AFileNotInTheFolder_IsReportedAndNothingIsWritten()
        {
            var output = Run("missing.xlsx");

            // The missing file is only reported, since Run has already asserted exit code 0.
            Assert.Contains("The file could not be read", output);
            // The profile still holds only the seeded offer, and its price is still 1.
            using (var db = new BillingDbContext(ConnectionString))
                Assert.Equal(1m, db.MeteredResourcePricing.Single(m => m.PricingProfileId == _profileId).MonthlyUnitPrice);
        }

        public void Dispose()
        {
            // The recursive delete also removes the month folder and the workbooks the importer
            // wrote.
            Directory.Delete(_folder, true);
        }
    }
}

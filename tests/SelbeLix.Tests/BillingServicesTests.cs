/*
 * Checks two billing services that need no outside setup: the licence manager when no licence is
 * activated, and the rendering of the invoice document. The licence test expects feature queries
 * to return nothing and every quota check to throw. The invoice test renders a document to a PDF
 * file, then checks the generated document text for the computed totals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MigraDocCore.Rendering;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // Billing services (licence manager in SelbeLix.WAP.Billing.Common.License): work behind the licence check.
    public class BillingServicesTests
    {
        [Fact]
        public void LicenceQuotaChecks_RefuseWithNoLicence()
        {
            // Initialize runs first, so the checks below see the manager with no activation
            // installed; every quota check then throws, even for a count of 1.
            BillingLicenseManager.Initialize();

            Assert.Null(BillingLicenseManager.GetProductFeatures());
            Assert.False(BillingLicenseManager.IsFeatureEnabled("Core"));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckAllSubscriptionsQuota(1));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckVacSubscriptionsQuota(1));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckPricingProfilesQuota(1));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckNotificationRulesQuota(1));
            // An activation the licensing server did not sign is not installed.
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.ReplaceActivationFile("{\"MachineId\":\"x\",\"Features\":\"{}\",\"Signature\":\"AA==\"}"));
        }
    
        [Fact]
        public void InvoiceDocument_RendersToAPdfFile()
        {
            string logo = Path.Combine(Path.GetTempPath(), "selbelix-invoice-logo.png");
            // A small blank PNG written to the temp folder gives the document a real logo file to
            // load.
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(40, 20))
            {
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, logo);
            }
            // Every display text set (as the seeded settings are), then the logo and formats.
            var settings = new InvoicePdfSettings();
            // Each writable string property is set to its own name, so every label in the document
            // is a known non-empty text; the DDL asserts below search for these names.
            foreach (var property in typeof(InvoicePdfSettings).GetProperties())
            {
                if (property.PropertyType == typeof(string) && property.CanWrite)
                {
                    property.SetValue(settings, property.Name);
                }
            }
            settings.CompanyLogoPath = logo;
            settings.CompanyLogoPosition = "Left";
            settings.DefaultDateFormatInCsv = "yyyy-MM-dd";
            var lineItems = new List<CustomerInvoiceLineItem>
            {
                new CustomerInvoiceLineItem { Name = "Virtual machine (Small)", Quantity = 720, UnitPrice = 0.05m, Amount = 36m },
                new CustomerInvoiceLineItem { Name = "Storage (GB)", Quantity = 100, UnitPrice = 0.1m, Amount = 10m },
            };
            var invoice = new CAMigraInvoiceDocument(lineItems, "tenant@example.test", "sub-1", new DateTime(2026, 11, 1),
                new DateTime(2026, 11, 30), "$", false, 0m, 0m, 42, "Production", new DateTime(2026, 12, 1), false, settings);

            // The document is built, laid out and saved. Only the first four bytes are then
            // checked, which in a PDF file are the %PDF header.
            var renderer = new PdfDocumentRenderer(true) { Document = invoice.CreateDocument(null) };
            renderer.RenderDocument();
            string path = Path.Combine(Path.GetTempPath(), "selbelix-invoice-test.pdf");
            renderer.PdfDocument.Save(path);

            byte[] head = new byte[4];
            using (var file = File.OpenRead(path))
            {
                file.Read(head, 0, 4);
            }
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(head));

            // With the previous balance and late fee shown, the month's charges are in the summary and the total due.
            var withLateFee = new CAMigraInvoiceDocument(lineItems, "tenant@example.test", "sub-1", new DateTime(2026, 11, 1),
                new DateTime(2026, 11, 30), "$", true, 0m, 5m, 42, "Production", new DateTime(2026, 12, 1), false, settings);
            // Writes the document object model as DDL text, so the totals can be asserted without
            // parsing the PDF.
            string ddl = MigraDocCore.DocumentObjectModel.IO.DdlWriter.WriteToString(withLateFee.CreateDocument(null));
            Assert.Contains("CurrentMonthCostDisplayName: $ 46", ddl);
            Assert.Contains("TotalDueDisplayName: $ 51", ddl);
        }
    }
}

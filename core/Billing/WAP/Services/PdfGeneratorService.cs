/*
 * Produces invoice PDFs with MigraDocCore. Invoice data is loaded through a repository, turned
 * into a document object, and rendered into a MemoryStream. The bytes are then copied out and the
 * file is named from the invoice start date. The constructor reads app settings once and caches
 * the PDF settings, the user profile settings and two invoice flags, so each instance uses the
 * values present when it was built. User invoices switch to the custom document path when
 * IsInvoicePdfCustomGenerated is set.
 */
using System;
using System.IO;
using SelbeLix.Billing.WAP.Services.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Extensions;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;

namespace SelbeLix.Billing.WAP.Services
{
    public class PdfGeneratorService : IPdfGeneratorService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
        /// <summary>
        /// Cached at construction and passed to every standard invoice document.
        /// </summary>
        private readonly bool _isPreviousBalanceAndLatePaymentFeeApplicable;
        /// <summary>
        /// Passed both to the invoice repository reads and to the document, so line items are
        /// loaded and laid out under the same grouping choice.
        /// </summary>
        private readonly bool _isInvoiceLineItemsGroupedPerRP;
        private InvoicePdfSettings Settings { get; }
        private UserProfileSettings UserProfileSettings { get; }

        /// <summary>
        /// Opens a repository during construction, so creating the service requires a working
        /// store. The settings reader and helper are used only inside this block.
        /// </summary>
        public PdfGeneratorService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;

            using (var repo = repositoryFactory.Create())
            {
                var settingsReader = new WAP.Settings.SettingsReader(repo.GetAppSettings());
                
                Settings = new InvoicePdfSettings(settingsReader);
                UserProfileSettings = new UserProfileSettings(settingsReader);

                var invoiceSettingsHelper = new InvoiceSettingsHelper(repo);
                _isPreviousBalanceAndLatePaymentFeeApplicable = invoiceSettingsHelper.IsPreviousBalanceAndLatePaymentFeeApplicable;
                _isInvoiceLineItemsGroupedPerRP = invoiceSettingsHelper.IsInvoiceLineItemsGroupedPerRP;
            }
        }

        /// <summary>
        /// The data repository is disposed before rendering starts. GenerateInvoicePDF(details,
        /// stream) then opens a separate repository for the render.
        /// </summary>
        public InvoicePDF GenerateInvoicePDF(long invoiceId)
        {
            var invoiceDetails = new BillingInvoiceOut();

            using (var repo = _repositoryFactory.Create())
            {
                invoiceDetails =
                    new BillingInvoicesRepository(repo).GetInvoiceById(invoiceId, _isInvoiceLineItemsGroupedPerRP);
            }

            var stream = new MemoryStream();
            GenerateInvoicePDF(invoiceDetails, stream);

            byte[] data;
            string fileName;
            // The file name depends only on InvoiceStartTime, formatted as Invoice_yyyy-MM-dd.pdf.
            // Two invoices with the same start date get the same name.
            GetOutputData(invoiceDetails.InvoiceStartTime, stream, out data, out fileName);

            return new InvoicePDF()
            {
                SubscriptionId = invoiceDetails.SubscriptionId, FileName = fileName, Data = data
            };
        }

        /// <summary>
        /// The custom setting is checked first, so with it on, the standard user invoice data is
        /// never loaded. AdminId comes from AccountUserId on this path and from AdminEmailId on the
        /// custom path.
        /// </summary>
        public InvoiceUserPDF GenerateUserInvoicePDF(long invoiceId)
        {
            if (Settings.IsInvoicePdfCustomGenerated)
            {
                return GetCustomUserInvoiceById(invoiceId);
            }

            BillingUserInvoiceOut userInvoiceDetails;

            using (var repo = _repositoryFactory.Create())
            {
                userInvoiceDetails =
                    new BillingUserInvoicesRepository(repo).GetUserInvoiceById(invoiceId,
                        _isInvoiceLineItemsGroupedPerRP);
            }

            var stream = new MemoryStream();
            GenerateUserInvoicePDF(userInvoiceDetails, stream);

            byte[] data;
            string fileName;
            GetOutputData(userInvoiceDetails.InvoiceStartTime, stream, out data, out fileName);

            return new InvoiceUserPDF()
            {
                AdminId = userInvoiceDetails.AccountUserId, FileName = fileName, Data = data
            };
        }


        /// <summary>
        /// Loads the same data as GetCustomUserInvoiceById but returns it unrendered.
        /// </summary>
        public CustomInvoicePdfDataOut GetTestCustomUserInvoiceContentById(long invoiceId)
        {
            CustomInvoicePdfDataOut customUserInvoiceDetails;

            using (var repo = _repositoryFactory.Create())
            {
                customUserInvoiceDetails =
                    new BillingUserInvoicesRepository(repo).GetCustomUserInvoiceById(invoiceId, UserProfileSettings);
            }
            return customUserInvoiceDetails;
        }


        public InvoiceUserPDF GetCustomUserInvoiceById(long invoiceId)
        {
            CustomInvoicePdfDataOut customUserInvoiceDetails;

            using (var repo = _repositoryFactory.Create())
            {
                customUserInvoiceDetails =
                    new BillingUserInvoicesRepository(repo).GetCustomUserInvoiceById(invoiceId, UserProfileSettings);
            }

            var stream = new MemoryStream();
            GenerateCustomUserInvoicePDF(customUserInvoiceDetails, stream);

            byte[] data;
            string fileName;
            GetOutputData(customUserInvoiceDetails.StartTime, stream, out data, out fileName);

            return new InvoiceUserPDF()
            {
                AdminId = customUserInvoiceDetails.AdminEmailId, FileName = fileName, Data = data
            };
        }

        /// <summary>
        /// Disposing the StreamWriter also closes the stream, so the bytes are copied with ToArray
        /// inside the using block. The stream cannot be reused after this call. ToArray returns the
        /// whole buffer whatever the Position is.
        /// </summary>
        private static void GetOutputData(DateTime startTime, MemoryStream stream, out byte[] data, out string fileName)
        {
            using (var writer = new StreamWriter(stream))
            {
                writer.Flush();
                stream.Flush();
                stream.Position = 0;
                data = stream.ToArray();
            }

            var jsonFileTime = startTime.ToString("yyyy-MM-dd");
            fileName = string.Format("Invoice_{0}.pdf", jsonFileTime);
        }

        /// <summary>
        /// The subscription-level document receives Subscription_Id and SubscriptionName. The
        /// user-level variant below passes null for both.
        /// </summary>
        internal void GenerateInvoicePDF(BillingInvoiceOut invoiceDetails, MemoryStream stream)
        {
            var invoice = new CAMigraInvoiceDocument(invoiceDetails.CustomerLineItems, invoiceDetails.AccountUserId,
                invoiceDetails.Subscription_Id, invoiceDetails.InvoiceStartTime, invoiceDetails.InvoiceEndTime,
                invoiceDetails.CurrencySymbol,
                _isPreviousBalanceAndLatePaymentFeeApplicable, invoiceDetails.PreviousBalance,
                invoiceDetails.LatePaymentFee, invoiceDetails.Id, invoiceDetails.SubscriptionName,
                invoiceDetails.InvoiceCreatedTime, _isInvoiceLineItemsGroupedPerRP, Settings);

            using (var repo = _repositoryFactory.Create())
            {
                // The repository is passed to CreateDocument, so it stays open for the whole
                // render.
                RenderPDF(stream, invoice, repo);
            }
        }

        internal void GenerateUserInvoicePDF(BillingUserInvoiceOut userInvoiceDetails, MemoryStream stream)
        {
            var invoice = new CAMigraInvoiceDocument(userInvoiceDetails.CustomerLineItems,
                userInvoiceDetails.AccountUserId, null,
                userInvoiceDetails.InvoiceStartTime, userInvoiceDetails.InvoiceEndTime,
                userInvoiceDetails.CurrencySymbol,
                _isPreviousBalanceAndLatePaymentFeeApplicable, userInvoiceDetails.PreviousBalance,
                userInvoiceDetails.LatePaymentFee, userInvoiceDetails.Id, null,
                userInvoiceDetails.InvoiceCreatedTime, _isInvoiceLineItemsGroupedPerRP, Settings);

            using (var repo = _repositoryFactory.Create())
            {
                RenderPDF(stream, invoice, repo);
            }
        }

        /// <summary>
        /// The custom document gets all its data up front and renders without a repository.
        /// </summary>
        internal void GenerateCustomUserInvoicePDF(CustomInvoicePdfDataOut customUserInvoiceDetails, MemoryStream stream)
        {
            var invoiceDocument = new CAMigraCustomInvoiceDocument(customUserInvoiceDetails, Settings,
                UserProfileSettings);
            RenderCustomPDF(stream, invoiceDocument);
        }

        /// <summary>
        /// Builds the document, switches it to CMYK colour, and renders with PdfDocumentRenderer's
        /// unicode flag set. Save is called with closeStream false, so the MemoryStream stays open
        /// for GetOutputData.
        /// </summary>
        private static void RenderPDF(MemoryStream stream, CAMigraInvoiceDocument invoiceDocument,
            ISelbeLixBillingRepository repo)
        {
            Document document = invoiceDocument.CreateDocument(repo);
            document.UseCmykColor = true;

            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true) {Document = document};
            pdfRenderer.RenderDocument();
            pdfRenderer.Save(stream, false);
        }

        /// <summary>
        /// Follows the same render and save steps as RenderPDF, but CreateDocument takes no
        /// repository.
        /// </summary>
        private static void RenderCustomPDF(MemoryStream stream, CAMigraCustomInvoiceDocument invoiceDocument)
        {
            Document document = invoiceDocument.CreateDocument();
            document.UseCmykColor = true;

            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true) {Document = document};
            pdfRenderer.RenderDocument();
            pdfRenderer.Save(stream, false);
        }
    }
}

/*
 * Builds a MigraDocCore document for one invoice PDF from a list of line items and an
 * InvoicePdfSettings object. CreateDocument totals the line amounts, defines styles, then picks
 * one of two layouts. The flat layout runs CreateInvoicePage then FillInvoiceContent, and can add
 * a quantity column. The provider layout runs CreateGroupedInvoicePage then
 * FillGroupProviderContent. The page step must come first, because it creates the section, the
 * summary text frame and the header and line-item tables that the fill step appends rows to.
 * Provider subtotals build up in the sum field as item rows are added and go back to zero after
 * each subtotal row.
 */
using SelbeLix.Billing.WAP;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using cabs = SelbeLix.Billing.AppSettings;

namespace SelbeLix.Billing.WAP.Services
{
	/// <summary>
	/// Holds one invoice's inputs in read-only properties, and keeps the document being built and
	/// its tables in fields. CreateDocument replaces those fields on each call.
	/// </summary>
	internal class CAMigraInvoiceDocument
	{
		/// <summary>
		/// Margin values in MigraDoc unit strings. Between them, the two paragraphs of a notes or
		/// section title keep 0.5cm apart.
		/// </summary>
		private static readonly string ParaSpaceAfter = "0.5cm";
		private static readonly string ParaSpaceBefore = "0.0cm";
		/// <summary>
		/// Both column sets add up to the 17cm summary width: 12 + 5 = 17 in the flat layout, and
		/// 10 + 3 + 4 = 17 when a quantity column is added.
		/// </summary>
		private static readonly string DefaultDescColumnWidth = "12cm";
		private static readonly string DefaultAmtColumnWidth = "5cm";
		private static readonly string GroupedDescColumnWidth = "10cm";
		private static readonly string GroupedQtyColumnWidth = "3cm";
		private static readonly string GroupedAmtColumnWidth = "4cm";
		/// <summary>
		/// RGB colors. The gray set styles the flat layout and the light-blue set styles the
		/// provider layout.
		/// </summary>
		private static readonly Color TableBorder = new Color((byte)81, (byte)125, (byte)192);
		private static readonly Color TableBlue = new Color((byte)235, (byte)240, (byte)249);
		private static readonly Color TableGray = new Color((byte)242, (byte)242, (byte)242);
		private static readonly Color TableLightGray = new Color((byte)211, (byte)211, (byte)211);
		private static readonly Color TableDarkGrey = new Color((byte)222, (byte)222, (byte)222);
		/// <summary>
		/// Same RGB values as InvoiceSummaryFillColor. Grouped tables therefore use one color for
		/// both border and fill.
		/// </summary>
		private static readonly Color InvoiceSummaryBorderColor = new Color((byte)135, (byte)206, (byte)250);
		private static readonly Color RowWhite = new Color((byte)255, (byte)255, (byte)255);
		private static readonly Color InvoiceSummaryFillColor = new Color((byte)135, (byte)206, (byte)250);
		private static readonly Color InvoiceProviderFillColor = new Color((byte)208, (byte)236, (byte)253);
		/// <summary>
		/// Font size in points for every row made by CreateHeaderRow.
		/// </summary>
		private static readonly int HeaderRowContentSize = 13;
		private static readonly string InvoiceSummaryColumnWidth = "17cm";

		/// <summary>
		/// Runs once, before any instance is built. This makes sure ImageSource.FromFile in the
		/// logo methods has an implementation, while the null check keeps one that was already set
		/// elsewhere.
		/// </summary>
		static CAMigraInvoiceDocument()
		{
			// MigraDocCore loads the logo through an image source implementation: PdfSharpCore's
			// ImageSharp one.
			if (MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl == null)
			{
				MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl =
					new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
			}
		}

		/// <summary>
		/// Created fresh by each CreateDocument call; every helper below adds to this instance.
		/// </summary>
		private Document document;
		/// <summary>
		/// Created by InvoiceSummary; the fill methods later add one paragraph to it.
		/// </summary>
		private TextFrame summaryFrame;
		/// <summary>
		/// Set by the page step and filled with item and total rows by the fill step.
		/// </summary>
		private Table lineItemsTable;
		private Table headerTable;
		/// <summary>
		/// Set only by the provider layout.
		/// </summary>
		private Table notesTable;
		private InvoicePdfSettings settings;
		/// <summary>
		/// Holds the rounded amount of the last item written by FillProviderItemsDetailRows.
		/// </summary>
		private decimal previousAmount;
		/// <summary>
		/// Running subtotal of rounded amounts for the provider being written;
		/// FillProviderTotalRows prints it and sets it back to zero.
		/// </summary>
		private decimal sum;
		/// <summary>
		/// Label texts built once by InvoiceSummary and read by both header builders.
		/// </summary>
		private InvoiceSummary invoiceSummaryInfo;

		private string AccountUserId { get; }

		private string SubscriptionId { get; }

		private DateTime InvoiceStartTime { get; }

		private DateTime InvoiceEndTime { get; }

		private string CurrencySymbol { get; }

		private bool IsPreviousBalanceAndLatePaymentFeeApplicable { get; }

		private decimal PreviousBalance { get; }

		private decimal LatePaymentFee { get; }

		/// <summary>
		/// Invoice start
		/// </summary>
		/// <param name="invoicelineItems">List of subscription invoice line items</param>
		/// <param name="accountUserId">Subscription admin id</param>
		/// <param name="subscriptionId">Subscription id</param>
		/// <param name="invoiceStartTime">invoice start time</param>
		/// <param name="invoiceEndTime">Invoice end time</param>
		/// <param name="currencySymbol">Currency symbol</param>
		/// <param name="isPreviousBalanceAndLatePaymentFeeApplicable">Previous balance and late payment fee shown or not</param>
		/// <param name="previousBalance">Previous balance</param>
		/// <param name="latePaymentFee">Late payment fee</param>
		/// <param name="invoiceId">Invoice id</param>
		/// <param name="subscriptionName">Subscription display name</param>
		/// <param name="invoiceCreatedTime">Invoice created time</param>
		public CAMigraInvoiceDocument(
			List<CustomerInvoiceLineItem> invoicelineItems,
			string accountUserId,
			string subscriptionId,
			DateTime invoiceStartTime,
			DateTime invoiceEndTime,
			string currencySymbol,
			bool isPreviousBalanceAndLatePaymentFeeApplicable,
			decimal previousBalance,
			decimal latePaymentFee,
			long invoiceId,
			string subscriptionName,
			DateTime invoiceCreatedTime,
			bool isInvoiceLineItemsGroupedPerRP,
			InvoicePdfSettings settings)
		{
			// Only stores the values; no argument is checked here, so a null item list or null
			// settings fails later in CreateDocument.
			AccountUserId = accountUserId;
			SubscriptionId = subscriptionId;
			InvoiceStartTime = invoiceStartTime;
			InvoiceEndTime = invoiceEndTime;
			CurrencySymbol = currencySymbol;
			IsPreviousBalanceAndLatePaymentFeeApplicable = isPreviousBalanceAndLatePaymentFeeApplicable;
			PreviousBalance = previousBalance;
			LatePaymentFee = latePaymentFee;
			InvoiceId = invoiceId;
			SubscriptionName = subscriptionName;
			InvoiceCreatedTime = invoiceCreatedTime;
			this.settings = settings;
			IsInvoiceLineItemsGroupedPerRP = isInvoiceLineItemsGroupedPerRP;
			InvoiceLineItems = invoicelineItems;
		}

		/// <summary>
		/// The repository is used only by the provider layout, to look up display names. Note that
		/// the layout choice comes from settings, while the quantity column comes from the
		/// constructor flag; the provider layout ignores that flag.
		/// </summary>
		public Document CreateDocument(ISelbeLixBillingRepository repo)
		{
			// Sum of raw, unrounded amounts: items of 10.5 and 4.25 give 14.75. An empty list
			// gives 0. Every total row prints this value.
			decimal currentMonthTotal = default(decimal);

			foreach (var lineitem in InvoiceLineItems)
			{
				currentMonthTotal += lineitem.Amount;
			}

			// A new document per call, so earlier output is not reused.
			this.document = new Document();
			this.document.Info.Title = "Invoice";

			// Styles must exist before CreateTable sets table.Style = "Table".
			DefineStyles();

			// Both branches build the page skeleton first, because the fill methods write into
			// lineItemsTable and summaryFrame.
			if (settings.IsInvoiceLineItemsGroupedPerProvider)
			{
				this.CreateGroupedInvoicePage(currentMonthTotal);

				FillGroupProviderContent(currentMonthTotal, repo);
			}
			else
			{
				this.CreateInvoicePage(currentMonthTotal);

				FillInvoiceContent(currentMonthTotal);
			}

			return this.document;
		}

		private long InvoiceId { get; }

		private string SubscriptionName { get; }

		private DateTime InvoiceCreatedTime { get; }

		private List<CustomerInvoiceLineItem> InvoiceLineItems { get; }

		private bool IsInvoiceLineItemsGroupedPerRP { get; }

		/// <summary>
		/// The Header and Footer tab stops place tab-separated text at 16cm (right aligned) and 8cm
		/// (centered).
		/// </summary>
		private void DefineStyles()
		{
			this.document.Styles["Normal"].Font.Name = "Verdana";
			this.document.Styles["Header"].ParagraphFormat.AddTabStop("16cm", TabAlignment.Right);
			this.document.Styles["Footer"].ParagraphFormat.AddTabStop("8cm", TabAlignment.Center);

			// The second font assignment overrides the first, so tables end up in 12pt Times New
			// Roman.
			Style style = this.document.Styles.AddStyle("Table", "Normal");
			style.Font.Name = "Verdana";
			style.Font.Name = "Times New Roman";
			style.Font.Size = 12;

			Style style2 = this.document.Styles.AddStyle("Reference", "Normal");
			style2.ParagraphFormat.SpaceBefore = "5mm";
			style2.ParagraphFormat.SpaceAfter = "5mm";
			style2.ParagraphFormat.TabStops.AddTabStop("16cm", TabAlignment.Right);
		}

		/// <summary>
		/// Order sets the layout: header and footer, logo in the page header, the summary spacer
		/// paragraph, the gray header table, the notes paragraph, then the line-item table with its
		/// heading row.
		/// </summary>
		private void CreateInvoicePage(decimal currentMonthTotal)
		{
			Section section;

			// currentMonthTotal is passed on, but the section header and footer do not print it.
			this.CreateDocumentHeader(currentMonthTotal, out section);

			// Putting the logo in the primary header repeats it on every page that uses that
			// header.
			this.CreateLogoForInvoice(section, settings.CompanyLogoPath);

			// Must run before any header row is written, because each row's text comes from
			// invoiceSummaryInfo.
			invoiceSummaryInfo = this.InvoiceSummary(section);

			//headerTable
			headerTable = this.CreateTable(section, TableDarkGrey);
			// The column must exist before CreateHeaderRow, which returns null on a table with no
			// columns; CreateCell then silently does nothing.
			this.CreateColumn(headerTable, InvoiceSummaryColumnWidth, ParagraphAlignment.Left);
			Row row = this.CreateHeaderRow(headerTable, TableDarkGrey, ParagraphAlignment.Left);
			this.CreateCell(row, 0, settings.InvoiceDisplayName, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Left, VerticalAlignment.Bottom, false, true);

			this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.InvoiceIdText);

			this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.InvoiceGeneratedDateText);

			if (settings.IsShowUserName)
			{
				this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.UserText);
			}

			if (SubscriptionName != null)
			{
				this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.SubscriptionText);
			}

			// The four balance rows go between the subscription row and the invoice period row.
			if (IsPreviousBalanceAndLatePaymentFeeApplicable)
			{
				this.InvoiceSummaryForDefaultInvoice();
			}

			this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.InvoicePeriodText);

			// Notes appear as a labeled paragraph in this layout, not as a table.
			this.CreateNotes(section);

			//Itemtable
			this.CreateParagraph(section, settings.LineItemsTableDisplayName, ParaSpaceAfter, ParaSpaceBefore);
			lineItemsTable = this.CreateTable(section, TableDarkGrey);

			// Column count decides how many cell indexes are valid: 2 for the flat view and 3 with
			// quantity. FillInvoiceContent writes to the same indexes.
			if (!IsInvoiceLineItemsGroupedPerRP)
			{
				this.CreateColumn(lineItemsTable, DefaultDescColumnWidth, ParagraphAlignment.Center);
				this.CreateColumn(lineItemsTable, DefaultAmtColumnWidth, ParagraphAlignment.Right);
			}
			else
			{
				this.CreateColumn(lineItemsTable, GroupedDescColumnWidth, ParagraphAlignment.Center);
				this.CreateColumn(lineItemsTable, GroupedQtyColumnWidth, ParagraphAlignment.Right);
				this.CreateColumn(lineItemsTable, GroupedAmtColumnWidth, ParagraphAlignment.Right);
			}

			// The title cells below must match the column count chosen above.
			Row row1 = this.CreateHeaderRow(lineItemsTable, TableDarkGrey, ParagraphAlignment.Center);

			CreateDefaultInvoiceTitleCell(row1, 0, settings.LineItemsTableDescriptionColumnName);

			if (IsInvoiceLineItemsGroupedPerRP)
			{
				CreateDefaultInvoiceTitleCell(row1, 1, settings.LineItemsTableQuantityColumnName);
				CreateDefaultInvoiceTitleCell(row1, 2, settings.LineItemsTableAmountColumnName);
			}
			else
			{
				CreateDefaultInvoiceTitleCell(row1, 1, settings.LineItemsTableAmountColumnName);
			}

			// Draws a 0.75pt box over the cells from column 0 to column 1 in row 0, that is the
			// first two cells of the heading row.
			lineItemsTable.SetEdge(0, 0, 2, 1, Edge.Box, BorderStyle.Single, 0.75, Color.Empty);
		}

		/// <summary>
		/// Fixed display order: previous balance, current month, late fee, total due.
		/// </summary>
		private void InvoiceSummaryForDefaultInvoice()
		{
			this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.PreviousBalanceText);

			this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.CurrentMonthTotalText);

			this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.LatePaymentFeeText);

			this.CreateRowCellForDefaultInvoice(headerTable, invoiceSummaryInfo.TotalDueText);
		}

		/// <summary>
		/// CreateParagraph appends ":" and a line break to the label. The notes text then follows
		/// after a tab and ends with another line break.
		/// </summary>
		private void CreateNotes(Section section)
		{
			// ParaSpaceAfter is passed for both spacing arguments, giving 0.5cm before and 0.5cm
			// after.
			Paragraph notesPara = this.CreateParagraph(section, settings.NotesDisplayName, ParaSpaceAfter, ParaSpaceAfter);

			notesPara.AddTab();
			notesPara.AddText(settings.Notes);
			notesPara.AddLineBreak();
		}

		/// <summary>
		/// Unlike the flat layout, the header and notes are boxed blue tables. The line-item table
		/// gets only its columns here; FillProviderTitleRows adds the column titles once per
		/// provider.
		/// </summary>
		private void CreateGroupedInvoicePage(decimal currentMonthTotal)
		{
			Section section;

			this.CreateDocumentHeader(currentMonthTotal, out section);

			// The logo goes into the section body, not the page header, so it appears only once at
			// the start.
			this.CreateLogoForGroupedProviderInvoice(section, settings.CompanyLogoPath);

			invoiceSummaryInfo = this.InvoiceSummary(section);

			// Detail rows get left and right borders and the footer row adds a bottom border, so
			// the rows form one closed box under the header row.
			headerTable = this.CreateTable(section, InvoiceSummaryBorderColor);
			this.CreateColumn(headerTable, InvoiceSummaryColumnWidth, ParagraphAlignment.Left);
			Row row = this.CreateHeaderRow(headerTable, InvoiceSummaryFillColor, ParagraphAlignment.Left);

			// Title cells are bold, with a visible border filled in the summary blue.
			this.CreateGroupedInvoiceTitleCell(row, 0, settings.InvoiceDisplayName);

			this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.InvoiceIdText);
			this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.InvoiceGeneratedDateText);

			if (settings.IsShowUserName)
			{
				this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.UserText);
			}

			if (SubscriptionName != null)
			{
				this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.SubscriptionText);
			}

			if (IsPreviousBalanceAndLatePaymentFeeApplicable)
			{
				this.CreateInvoiceSummaryForGroupedInvoice();
			}

			// The invoice period is always the last row, because its footer row draws the box's
			// bottom edge.
			Row footerRow = this.CreateFooterRowForGroupedInvoice(headerTable);
			this.CreateCell(footerRow, 0, invoiceSummaryInfo.InvoicePeriodText, InvoiceSummaryFillColor, RowWhite, ParagraphAlignment.Left, VerticalAlignment.Center, false);

			// Spacer row with hidden borders, separating this table from the notes table.
			this.CreateEmptyRow(headerTable);

			// Notes use the same boxed pattern: a header row, then a footer row holding the text.
			notesTable = this.CreateTable(section, InvoiceSummaryBorderColor);
			this.CreateColumn(notesTable, InvoiceSummaryColumnWidth, ParagraphAlignment.Left);
			Row notesHeaderRow = this.CreateHeaderRow(notesTable, InvoiceSummaryFillColor, ParagraphAlignment.Left);

			this.CreateGroupedInvoiceTitleCell(notesHeaderRow, 0, settings.NotesDisplayName);

			Row footerNotesRow = this.CreateFooterRowForGroupedInvoice(notesTable);
			this.CreateCell(footerNotesRow, 0, settings.Notes, InvoiceSummaryFillColor, RowWhite, ParagraphAlignment.Left, VerticalAlignment.Center, false);

			this.CreateEmptyRow(notesTable);

			// Borders use the fill blue here, unlike the header and notes tables, which pass the
			// border color.
			lineItemsTable = this.CreateTable(section, InvoiceSummaryFillColor);
			this.CreateColumn(lineItemsTable, DefaultDescColumnWidth, ParagraphAlignment.Center);
			// Only two columns, description and amount. Provider rows write cell indexes 0 and 1.
			this.CreateColumn(lineItemsTable, DefaultAmtColumnWidth, ParagraphAlignment.Left);
		}

		/// <summary>
		/// Same order as the flat layout; every row is boxed on its left and right sides.
		/// </summary>
		private void CreateInvoiceSummaryForGroupedInvoice()
		{
			this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.PreviousBalanceText);
			this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.CurrentMonthTotalText);
			this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.LatePaymentFeeText);

			this.CreateRowCellForGroupedInvoice(headerTable, invoiceSummaryInfo.TotalDueText);
		}

		/// <summary>
		/// Each layout calls this exactly once, so the document has a single section and
		/// LastSection in the fill methods points to it.
		/// </summary>
		private void CreateDocumentHeader(decimal currentMonthTotal, out Section section)
		{
			section = this.document.AddSection();
			// The one date format for every date in the document, including the invoice period and
			// created time.
			string dateFormat = settings.DefaultDateFormatInCsv;

			// The header text is skipped when empty or null; with no header text, the flat
			// layout's header holds only the logo.
			if (!string.IsNullOrEmpty(settings.HeaderContent))
			{
				var headerPara = section.Headers.Primary.AddParagraph();
				headerPara.AddFormattedText(settings.HeaderContent, TextFormat.Bold);
				headerPara.Format.Alignment = ParagraphAlignment.Center;
				headerPara.Format.Font.ApplyFont(new Font() { Name = "Times New Roman", Size = 12 });
				headerPara.Format.SpaceAfter = "0.2cm";
			}

			if (!string.IsNullOrEmpty(settings.FooterContent))
			{
				section.Footers.Primary.AddParagraph().AddFormattedText(settings.FooterContent);
			}

			// When this is false, the same label and date go at the end of the body instead (see
			// CreatePdfGenerationDateContent and the end of FillInvoiceContent).
			if (settings.IsShowPdfGeneratedDateOnFooter)
			{
				var footerSignature = section.Footers.Primary.AddParagraph();
				footerSignature.AddFormattedText(settings.InvoicePdfGeneratedDateDisplayName);
				footerSignature.Format.Alignment = ParagraphAlignment.Right;
				footerSignature.AddDateField(dateFormat);
			}
		}

		/// <summary>
		/// Height is fixed at 2.5cm and the width follows the image's aspect ratio.
		/// WrapStyle.Through keeps the image from pushing text aside.
		/// </summary>
		private void CreateLogoForInvoice(Section section, string imagePath)
		{
			// Reads the image from the file path in settings when the image is loaded.
			Image img = section.Headers.Primary.AddImage(MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromFile(imagePath));
			img.Height = "2.5cm";
			img.LockAspectRatio = true;
			img.RelativeVertical = RelativeVertical.Line;
			img.RelativeHorizontal = RelativeHorizontal.Margin;
			img.Top = ShapePosition.Top;
			// The setting must name a ShapePosition member such as Left, Right or Center;
			// Enum.Parse throws otherwise.
			ShapePosition position = (ShapePosition)Enum.Parse(typeof(ShapePosition), settings.CompanyLogoPosition);
			img.Left = position;
			img.WrapFormat.Style = WrapStyle.Through;
		}

		/// <summary>
		/// Same sizing and placement as CreateLogoForInvoice. The added empty paragraph gives the
		/// following frame and tables a line to sit under; the caller ignores the return value.
		/// </summary>
		private Paragraph CreateLogoForGroupedProviderInvoice(Section section, string imagePath)
		{
			Image img = section.AddImage(MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromFile(imagePath));
			img.Height = "2.5cm";
			img.LockAspectRatio = true;
			img.RelativeVertical = RelativeVertical.Line;
			img.RelativeHorizontal = RelativeHorizontal.Margin;
			img.Top = ShapePosition.Top;
			ShapePosition position = (ShapePosition)Enum.Parse(typeof(ShapePosition), settings.CompanyLogoPosition);
			img.Left = position;
			img.WrapFormat.Style = WrapStyle.Through;
			// The empty paragraph is added after the image, so the following content starts below
			// it.
			return section.AddParagraph();
		}

		/// <summary>
		/// For the text "Notes", this writes a bold "Notes:" followed by a line break; the caller
		/// may append more to the returned paragraph.
		/// </summary>
		private Paragraph CreateParagraph(Section section, string paragraphText, string spaceAfter, string spaceBefore)
		{
			Paragraph paragraph = section.AddParagraph();
			paragraph.Format.SpaceAfter = spaceAfter;
			paragraph.Format.SpaceBefore = spaceBefore;
			paragraph.AddFormattedText(string.Format("{0}:", paragraphText), TextFormat.Bold);
			paragraph.AddLineBreak();
			return paragraph;
		}

		/// <summary>
		/// Creates a 7cm by 3cm text frame, 5cm below the page top at the left margin, and builds
		/// every label line used by the header tables.
		/// </summary>
		private InvoiceSummary InvoiceSummary(Section section)
		{
			InvoiceSummary summary = new InvoiceSummary();
			// Stored in a field so the fill methods can add to it after the tables are built.
			this.summaryFrame = section.AddTextFrame();
			this.summaryFrame.Height = "3.0cm";
			this.summaryFrame.Width = "7.0cm";
			this.summaryFrame.Left = ShapePosition.Left;
			this.summaryFrame.RelativeHorizontal = RelativeHorizontal.Margin;
			this.summaryFrame.Top = "5.0cm";
			this.summaryFrame.RelativeVertical = RelativeVertical.Page;

			summary.InvoiceIdText = string.Format("{0}: {1}",
				settings.InvoiceIdDisplayName, InvoiceId);

			summary.UserText = string.Format("{0}: {1}",
				settings.UserDisplayName, AccountUserId);

			summary.SubscriptionText = string.Format("{0}: {1}",
					settings.SubscriptionDisplayName, SubscriptionName);

			// Appends the id to the name line, for example "Subscription: Test - 42".
			if (settings.IsShowSubscriptionId)
			{
				summary.SubscriptionText = string.Format("{0} - {1}",
				summary.SubscriptionText, SubscriptionId);
			}

			string dateFormat = settings.DefaultDateFormatInCsv;
			string invoiceCreatedTime = InvoiceCreatedTime.ToString(dateFormat);

			summary.InvoiceGeneratedDateText = string.Format("{0}: {1}", settings.InvoiceGeneratedDateDisplayName,
				invoiceCreatedTime);

			// The period is joined with a plain hyphen, so a date format that itself contains
			// hyphens makes the two dates hard to tell apart.
			string invoicePeriodStart = InvoiceStartTime.ToString(dateFormat), invoicePeriodEnd = InvoiceEndTime.ToString(dateFormat);

			string invoicePeriod = invoicePeriodStart + "-" + invoicePeriodEnd;
			summary.InvoicePeriodText = string.Format("{0}: {1}",
				settings.InvoicePeriodDisplayName, invoicePeriod);

			// Zero prints as "-". Rounding to 2 decimals uses banker's rounding and keeps the
			// decimal's scale, so 12.5 prints as "12.5" and 3.456 as "3.46".
			string previousBalance = PreviousBalance == 0 ? "-"
						: CurrencySymbol + " " + Math.Round(PreviousBalance, 2);
			summary.PreviousBalanceText = string.Format("{0}: {1}",
				settings.PreviousBalanceDisplayName, previousBalance);

			string latePaymentFee = LatePaymentFee == 0 ? "-"
						: CurrencySymbol + " " + Math.Round(LatePaymentFee, 2);
			summary.LatePaymentFeeText = string.Format("{0}: {1}",
				settings.LatePaymentFeeDisplayName, latePaymentFee);

			// Recomputed here from the same items, so it equals the currentMonthTotal passed to
			// CreateDocument.
			summary.CurrentMonthTotal = InvoiceLineItems.Sum(x => x.Amount);
			string currentMonthCost = summary.CurrentMonthTotal == 0 ? "-"
						: CurrencySymbol + " " + Math.Round(summary.CurrentMonthTotal, 2);
			summary.CurrentMonthTotalText = string.Format("{0}: {1}",
				settings.CurrentMonthCostDisplayName, currentMonthCost);

			// Total due adds only the late fee to the item sum: a fee of 5 and items worth 100
			// print 105. The previous balance appears on its own line only.
			decimal totalDue = LatePaymentFee + summary.CurrentMonthTotal;
			string invoiceTotalDue = totalDue == 0 ? "-"
						: CurrencySymbol + " " + Math.Round(totalDue, 2);
			summary.TotalDueText = string.Format("{0}: {1}",
				settings.TotalDueDisplayName, invoiceTotalDue);

			// Empty paragraph with 0.5cm above and 1cm below; it separates the summary area from
			// the next table.
			Paragraph para1 = section.AddParagraph();
			para1.Format.SpaceBefore = "0.5cm";
			para1.Format.SpaceAfter = "1cm";
			return summary;
		}

		/// <summary>
		/// Adds one column of the given width.
		/// </summary>
		private void CreateColumn(Table table, string columnWidth, ParagraphAlignment aligment = ParagraphAlignment.Left)
		{
			table.AddColumn(columnWidth);
			// The alignment is set on the whole table, not on the column, so the last call wins.
			// In the flat two-column table, the table ends up Right aligned.
			table.Format.Alignment = aligment;
		}

		/// <summary>
		/// Returns null when the table has no columns. Callers pass that null straight to
		/// CreateCell, which then skips the cell.
		/// </summary>
		private Row CreateHeaderRow(Table table, Color rowColor, ParagraphAlignment paraAlignment)
		{
			if (table.Columns.Count <= 0)
			{
				return null;
			}

			Row row = table.AddRow();
			// A heading-format row repeats at the top of each page when the table breaks across
			// pages.
			row.HeadingFormat = true;
			row.Format.Alignment = paraAlignment;
			row.Format.Font.Bold = true;
			row.Format.Font.Size = HeaderRowContentSize;
			row.Borders.Visible = true;
			row.Shading.Color = rowColor;
			return row;
		}

		private Row CreateRow(Table table)
		{
			return table.AddRow();
		}

		/// <summary>
		/// cellIndex must name an existing column. The border color is set even when the border is
		/// hidden.
		/// </summary>
		private void CreateCell(Row row, int cellIndex, string rowText, Color borderColor, Color fillColor,
			ParagraphAlignment cellAlignment = ParagraphAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Bottom,
			bool border = false, bool isBold = false)
		{
			// Skips rows that CreateHeaderRow or CreateDetailRow returned as null.
			if (row == null)
			{
				return;
			}

			// The text is added as a new paragraph, so calling this twice on one cell stacks two
			// lines.
			row.Cells[cellIndex].AddParagraph(rowText);
			row.Cells[cellIndex].Format.Alignment = cellAlignment;
			row.Cells[cellIndex].VerticalAlignment = verticalAlignment;
			row.Cells[cellIndex].Borders.Visible = border;
			row.Cells[cellIndex].Borders.Color = borderColor;
			row.Cells[cellIndex].Shading.Color = fillColor;
			row.Cells[cellIndex].Format.Font.Bold = isBold;
		}

		/// <summary>
		/// Borderless spacer row used between blocks; does nothing on a table with no columns.
		/// </summary>
		private void CreateEmptyRow(Table table)
		{
			if (table.Columns.Count <= 0)
			{
				return;
			}

			table.AddRow().Borders.Visible = false;
		}

		/// <summary>
		/// Middle row of a blue box: white, left and right borders, no top or bottom.
		/// </summary>
		private void CreateRowCellForGroupedInvoice(Table table, string rowText)
		{
			Row detailRow = this.CreateDetailRow(table, RowWhite, true, true);
			this.CreateCell(detailRow, 0, rowText, InvoiceSummaryFillColor, RowWhite, ParagraphAlignment.Left, VerticalAlignment.Bottom, false);
		}

		/// <summary>
		/// Last row of a blue box: left, right and bottom borders visible, top hidden.
		/// </summary>
		private Row CreateFooterRowForGroupedInvoice(Table table)
		{
			return this.CreateDetailRow(table, RowWhite, true, true, false, true);
		}

		/// <summary>
		/// Gray, borderless row, which gives the flat header a single shaded block.
		/// </summary>
		private void CreateRowCellForDefaultInvoice(Table table, string rowText)
		{
			Row detailRow = this.CreateDetailRow(table, TableDarkGrey, false, false);
			this.CreateCell(detailRow, 0, rowText, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Left, VerticalAlignment.Bottom, false);
		}

		/// <summary>
		/// Returns null when the table has no columns. The border flags set each side separately on
		/// top of the table's default borders.
		/// </summary>
		private Row CreateDetailRow(Table table, Color rowColor,
			bool borderLeft = false, bool borderRight = false, bool borderTop = false, bool borderBottom = false)
		{
			if (table.Columns.Count <= 0)
			{
				return null;
			}

			Row row = this.CreateRow(table);
			row.HeadingFormat = false;
			row.Format.Alignment = ParagraphAlignment.Left;
			row.Format.Font.Bold = false;

			row.Borders.Left.Visible = borderLeft;
			row.Borders.Right.Visible = borderRight;
			row.Borders.Top.Visible = borderTop;
			row.Borders.Bottom.Visible = borderBottom;
			row.Shading.Color = rowColor;

			return row;
		}

		/// <summary>
		/// Default borders are 0.25pt, with 0.5pt on the left and right sides, all in the given
		/// color.
		/// </summary>
		private Table CreateTable(Section section, Color color)
		{
			Table table = section.AddTable();
			table.Style = "Table";
			table.Borders.Color = color;
			table.Borders.Width = 0.25;
			table.Borders.Left.Width = 0.5d;
			table.Borders.Right.Width = 0.5d;
			table.Rows.LeftIndent = 0d;
			return table;
		}

		/// <summary>
		/// Writes one block per non-tax provider in order of first appearance, then the tax items,
		/// then the grand total and the date paragraph. For example, items A:10, B:5, A:2 and
		/// Tax:1.5 print A with 10 and 2 (subtotal 12), then B (5), then Tax with 1.5 and no
		/// subtotal row, then a total of 18.5.
		/// </summary>
		private void FillGroupProviderContent(decimal currentMonthTotal, ISelbeLixBillingRepository repo)
		{
			Paragraph paragraph = this.summaryFrame.AddParagraph();

			// Maps raw provider keys to display names; keys not found are shown as they are.
			IDictionary<string, string> friendlyProviderNames = repo.GetFriendlyProviderNames();
			// Provider "Tax" is matched exactly and case-sensitively, and those items are kept out
			// of the provider groups.
			var itemGroups = InvoiceLineItems.Where(x => x.Provider != "Tax").GroupBy(i => i.Provider);
			List<CustomerInvoiceLineItem> taxLineItems = InvoiceLineItems.Where(x => x.Provider == "Tax").ToList();

			foreach (var itemGroup in itemGroups)
			{
				// Dictionary lookup with a fallback to the raw key.
				string providerName = friendlyProviderNames.ContainsKey(itemGroup.Key) ? friendlyProviderNames[itemGroup.Key] : itemGroup.Key;

				// provider name
				this.FillProviderTitleRows(providerName);

				// line item rows
				foreach (CustomerInvoiceLineItem item in itemGroup)
				{
					this.FillProviderItemsDetailRows(item);
				}

				// provider total rows
				this.FillProviderTotalRows(providerName);
			}

			// Tax items get a title row and item rows but no subtotal row, so their amounts stay
			// in sum after this block.
			if (taxLineItems.Count > 0)
			{
				string taxName = friendlyProviderNames.ContainsKey("Tax") ? friendlyProviderNames["Tax"] : "Tax";
				this.FillProviderTitleRows(taxName);
				foreach (var item in taxLineItems)
				{
					this.FillProviderItemsDetailRows(item);
				}
			}

			// summary
			this.FillInvoiceTotalRows(currentMonthTotal);

			// The date paragraph is added to the body only when it is not shown in the footer.
			paragraph = this.CreatePdfGenerationDateContent(paragraph);
		}

		/// <summary>
		/// Returns the new paragraph when one is added; otherwise returns the argument unchanged.
		/// </summary>
		private Paragraph CreatePdfGenerationDateContent(Paragraph paragraph)
		{
			if (!settings.IsShowPdfGeneratedDateOnFooter)
			{
				paragraph = this.document.LastSection.AddParagraph();
				paragraph.Format.SpaceBefore = "1cm";
				paragraph.AddFormattedText(settings.InvoicePdfGeneratedDateDisplayName);
				paragraph.Format.Alignment = ParagraphAlignment.Center;
				paragraph.AddDateField(settings.DefaultDateFormatInCsv);
			}

			return paragraph;
		}

		/// <summary>
		/// Prints the subtotal built up since the last reset, then clears it. The call must follow
		/// that provider's item rows. Because the subtotal adds rounded amounts, it can differ from
		/// the grand total: 1.005 and 2.005 round to 1.00 and 2.00 for a subtotal of 3.00, while
		/// the raw sum 3.010 prints 3.01.
		/// </summary>
		private void FillProviderTotalRows(string providerName)
		{
			// provider sum description
			string summaryName = settings.LineItemsSumDisplayName + " (" + providerName + ")";
			// The subtotal label cell uses a white fill and the amount cell uses the provider
			// blue.
			string providerSummary = CurrencySymbol + " " + Math.Round(this.sum, 2).ToString();

			Row row = this.CreateFooterRowForGroupedInvoice(lineItemsTable);
			this.CreateCell(row, 0, summaryName, InvoiceSummaryFillColor, RowWhite, ParagraphAlignment.Right, VerticalAlignment.Bottom, false);
			this.CreateCell(row, 1, providerSummary, InvoiceProviderFillColor, InvoiceProviderFillColor, ParagraphAlignment.Right, VerticalAlignment.Bottom, false);

			// Reset so the next provider starts from zero.
			this.sum = default(decimal);
			this.CreateEmptyRow(lineItemsTable);
		}

		/// <summary>
		/// Spacer row, then one label and amount row. Its cells have hidden borders and are filled
		/// in the provider blue.
		/// </summary>
		private void FillInvoiceTotalRows(decimal currentMonthTotal)
		{
			this.CreateEmptyRow(lineItemsTable);
			Row row = this.CreateRow(lineItemsTable);

			this.CreateCell(row, 0, settings.LineItemsSumDisplayName, InvoiceSummaryFillColor,
				InvoiceProviderFillColor, ParagraphAlignment.Right, VerticalAlignment.Bottom, false, true);

			// Uses the raw sum from CreateDocument, which includes tax items.
			string invoiceSummary = CurrencySymbol + " " + Math.Round(currentMonthTotal, 2);

			this.CreateCell(row, 1, invoiceSummary, InvoiceSummaryFillColor,
				InvoiceProviderFillColor, ParagraphAlignment.Right, VerticalAlignment.Bottom, false);
		}

		/// <summary>
		/// One description and amount row; the amount is shown rounded to 2 places and added,
		/// rounded, to the running subtotal.
		/// </summary>
		private void FillProviderItemsDetailRows(CustomerInvoiceLineItem item)
		{
			Row row = this.CreateRow(lineItemsTable);
			row.TopPadding = 1.5;
			this.CreateGroupedInvoiceCell(row, 0, item.Name, ParagraphAlignment.Left);
			string unitPrice = CurrencySymbol + " " + Math.Round(item.Amount, 2);
			this.CreateGroupedInvoiceCell(row, 1, unitPrice, ParagraphAlignment.Right);
			// Stores and adds the rounded value, so the subtotal matches the printed amounts.
			this.previousAmount = Math.Round(item.Amount, 2);
			this.sum += this.previousAmount;
		}

		/// <summary>
		/// Gray, bold, centered cell with no border, used for the flat table's column titles.
		/// </summary>
		private void CreateDefaultInvoiceTitleCell(Row row, int index, string text)
		{
			this.CreateCell(row, index, text, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Center, VerticalAlignment.Bottom, false, true);
		}

		private void CreateGroupedInvoiceTitleCell(Row row, int index, string text)
		{
			this.CreateCell(row, index, text, InvoiceSummaryFillColor, InvoiceSummaryFillColor, ParagraphAlignment.Left, VerticalAlignment.Bottom, true, true);
		}

		private void CreateDefaultInvoiceCell(Row row, int index, string text, ParagraphAlignment textAlignment = ParagraphAlignment.Left)
		{
			this.CreateCell(row, index, text, TableDarkGrey, RowWhite, textAlignment, VerticalAlignment.Bottom, true, false);
		}

		private void CreateGroupedInvoiceCell(Row row, int index, string text, ParagraphAlignment textAlignment = ParagraphAlignment.Left)
		{
			this.CreateCell(row, index, text, InvoiceSummaryFillColor, RowWhite, textAlignment, VerticalAlignment.Bottom, true, false);
		}

		/// <summary>
		/// A spacer row, then a bold blue row with the provider name in cell 0 and cell 1 left
		/// empty, then a row repeating the description and amount column titles for this provider.
		/// </summary>
		private void FillProviderTitleRows(string providerName)
		{
			this.CreateEmptyRow(lineItemsTable);
			// Built directly rather than with CreateCell, so only the name cell gets text.
			Row hvalRow = this.CreateRow(lineItemsTable);
			hvalRow.Borders.Visible = false;
			hvalRow.Format.Font.Bold = true;
			hvalRow.Shading.Color = InvoiceSummaryFillColor;
			hvalRow.Cells[0].Format.Alignment = ParagraphAlignment.Left;
			hvalRow.Cells[0].AddParagraph(providerName);

			// The column titles are repeated for each provider, since the table has no shared
			// heading row in this layout.
			Row hRow = this.CreateRow(lineItemsTable);
			this.CreateGroupedInvoiceCell(hRow, 0, settings.LineItemsTableDescriptionColumnName, ParagraphAlignment.Center);

			this.CreateGroupedInvoiceCell(hRow, 1, settings.LineItemsTableAmountColumnName, ParagraphAlignment.Center);
		}

		/// <summary>
		/// Writes one row per item in list order, a spacer, and a total row. With the quantity
		/// column it writes 3 cells per row, otherwise 2.
		/// </summary>
		private void FillInvoiceContent(decimal currentMonthTotal)
		{
			// Empty paragraph in the summary frame; the frame holds no text.
			this.summaryFrame.AddParagraph();
			foreach (CustomerInvoiceLineItem item in InvoiceLineItems)
			{
				Row row = this.CreateRow(lineItemsTable);
				row.TopPadding = 1.5;
				row.Cells[0].Shading.Color = new Color(252, 252, 252);
				row.Cells[1].Shading.Color = new Color(252, 252, 252);

				this.CreateDefaultInvoiceCell(row, 0, item.Name, ParagraphAlignment.Left);

				// The quantity is rounded to a whole number using banker's rounding, so 2.5 shows
				// as "2" and 3.5 as "4".
				if (IsInvoiceLineItemsGroupedPerRP)
				{
					//Quantity
					string quantity = Math.Round(item.Quantity, 0).ToString();
					this.CreateDefaultInvoiceCell(row, 1, quantity, ParagraphAlignment.Right);

					//Amount
					string grpAmount = CurrencySymbol + " " + Math.Round(item.Amount, 2).ToString();
					this.CreateDefaultInvoiceCell(row, 2, grpAmount, ParagraphAlignment.Right);
				}
				else
				{
					string amount = CurrencySymbol + " " + Math.Round(item.Amount, 2).ToString();
					this.CreateDefaultInvoiceCell(row, 1, amount, ParagraphAlignment.Right);
				}
			}

			// Spacer row between the items and the total.
			this.CreateEmptyRow(lineItemsTable);

			Row totalRow = this.CreateRow(lineItemsTable);

			// The flat view puts the label in cell 0 and the total in cell 1.
			if (!IsInvoiceLineItemsGroupedPerRP)
			{
				this.CreateCell(totalRow, 0, settings.LineItemsSumDisplayName, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Right, VerticalAlignment.Bottom, false, true);
				string invoiceSummaryy = this.CurrencySymbol + " " + Math.Round(currentMonthTotal, 2);
				this.CreateCell(totalRow, 1, invoiceSummaryy, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Right, VerticalAlignment.Bottom, false);
			}
			else
			{
				// Cell 1 is styled before the merge so that the gray fill covers the span.
				// MergeRight = 1 then lets the label in cell 0 span the description and quantity
				// columns, and the total goes in column 2.
				this.CreateCell(totalRow, 1, string.Empty, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Left, VerticalAlignment.Bottom, false);
				this.CreateCell(totalRow, 0, settings.LineItemsSumDisplayName, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Right, VerticalAlignment.Bottom, false, true);
				totalRow.Cells[0].MergeRight = 1;
				string grpInvoiceSummary = this.CurrencySymbol + " " + Math.Round(currentMonthTotal, 2);
				this.CreateCell(totalRow, 2, grpInvoiceSummary, TableDarkGrey, TableDarkGrey, ParagraphAlignment.Right, VerticalAlignment.Bottom, false);
			}

			// For pdf generation date display
			if (!settings.IsShowPdfGeneratedDateOnFooter)
			{
				// Same date paragraph as CreatePdfGenerationDateContent, added at the end of the
				// only section.
				var footerSignature = this.document.LastSection.AddParagraph();
				footerSignature.Format.SpaceBefore = "1cm";
				footerSignature.AddFormattedText(settings.InvoicePdfGeneratedDateDisplayName);
				footerSignature.Format.Alignment = ParagraphAlignment.Center;

				string dateFormat = settings.DefaultDateFormatInCsv;

				footerSignature.AddDateField(dateFormat);
			}
		}
	}
}

/*
 * Turns one invoice's prepared data and the PDF label settings into an unrendered MigraDoc
 * Document. CreateDocument builds a single section in this order: the title, the two address
 * blocks, the invoice id and dates, two line-item tables through AddSummaryTable, the total, and
 * optional notes and footer. Every label falls back to an English default when its setting is
 * null, while an empty-string label is printed as is. Money and NonEmpty format the values that go
 * into these parts.
 */
using System.Collections.Generic;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace SelbeLix.Billing.WAP.Services
{
	/// <summary>
	/// The custom invoice layout: the issuing company and the tenant side by side, the invoice
	/// period, the cost summary and the subscription summary tables, and the final billable amount.
	/// </summary>
	internal class CAMigraCustomInvoiceDocument
	{
		private readonly CustomInvoicePdfDataOut data;
		private readonly InvoicePdfSettings settings;
		private readonly UserProfileSettings userProfileSettings;

		public CAMigraCustomInvoiceDocument(CustomInvoicePdfDataOut data, InvoicePdfSettings settings, UserProfileSettings userProfileSettings)
		{
			this.data = data;
			this.settings = settings;
			this.userProfileSettings = userProfileSettings;
		}

		public Document CreateDocument()
		{
			var document = new Document();
			document.Info.Title = "Invoice";
			document.Styles["Normal"].Font.Name = "Verdana";
			document.Styles["Normal"].Font.Size = 10;
			Section section = document.AddSection();

			Paragraph title = section.AddParagraph(settings.InvoiceDisplayName ?? "Invoice");
			title.Format.Font.Size = 16;
			title.Format.Font.Bold = true;
			title.Format.SpaceAfter = "0.5cm";

			Table parties = section.AddTable();
			parties.AddColumn("8.5cm");
			parties.AddColumn("8.5cm");
			Row row = parties.AddRow();
			// The issuer name falls back to the user profile's CompanyName only when
			// AdminCompanyName is null. NonEmpty then drops null or empty parts, so with a name of
			// "A", a null first line and a city of "B", the cell reads "A\nB" with no blank line.
			row.Cells[0].AddParagraph(string.Join("\n", NonEmpty(data.AdminCompanyName ?? userProfileSettings?.CompanyName,
				data.AdminAddressLine1, data.AdminAddressLine2, data.AdminCity, data.AdminCountry, data.AdminPostalCode,
				data.AdminPhoneNumber, data.AdminEmailId)));
			row.Cells[1].AddParagraph(string.Join("\n", NonEmpty(data.TenantCompanyName, data.TenantAddressLine1,
				data.TenantAddressLine2, data.TenantCity, data.TenantCountry, data.TenantPostalCode, data.TenantPhoneNumber,
				data.TenantEmailId)));

			// Dates are printed as yyyy-MM-dd. The period line shows StartTime and EndTime joined
			// by " - ", and each line ends in \n except the last.
			Paragraph period = section.AddParagraph();
			period.Format.SpaceBefore = "0.5cm";
			period.AddText(string.Format("{0} {1}\n", settings.InvoiceIdDisplayName ?? "Invoice Id", data.InvoiceId));
			period.AddText(string.Format("{0} {1:yyyy-MM-dd} - {2:yyyy-MM-dd}\n", settings.InvoicePeriodDisplayName ?? "Period", data.StartTime, data.EndTime));
			period.AddText(string.Format("{0} {1:yyyy-MM-dd}", settings.InvoiceGeneratedDateDisplayName ?? "Created", data.CreatedTime));

			// The cell delegate returns one string per column: description, quantity, unit price,
			// amount. Null entries become empty cells. Subscription rows put the subscription name
			// and description into one cell, joined by a space.
			AddSummaryTable(section, data.InvoiceCostSummaryList, i => new[] { i.Description, i.Quantity, Money(i.UnitPrice), Money(i.Amount) });
			AddSummaryTable(section, data.InvoiceSubscriptionSummaryList,
				i => new[] { i.SubscriptionName + " " + i.Description, i.Quantity, Money(i.UnitPrice), Money(i.Amount) });

			// The total comes from GetFinalBillableAmount, so it can differ from the sum of the
			// Amount cells shown in the two tables.
			Paragraph total = section.AddParagraph(string.Format("{0}: {1}", settings.LineItemsSumDisplayName ?? "Total", Money(data.GetFinalBillableAmount())));
			total.Format.SpaceBefore = "0.5cm";
			total.Format.Font.Bold = true;
			total.Format.Alignment = ParagraphAlignment.Right;

			if (!string.IsNullOrEmpty(settings.Notes))
			{
				section.AddParagraph(settings.Notes).Format.SpaceBefore = "0.5cm";
			}
			if (!string.IsNullOrEmpty(settings.FooterContent))
			{
				section.Footers.Primary.AddParagraph(settings.FooterContent);
			}
			return document;
		}

		/// <summary>
		/// Adds an empty paragraph to make a 0.5 cm gap, then a bordered four-column table whose
		/// widths add up to 17 cm, the same as the two 8.5 cm address columns. The header row is
		/// marked HeadingFormat, so MigraDoc repeats it on each page the table spans. An empty list
		/// gives a table with only the header row.
		/// </summary>
		private void AddSummaryTable<T>(Section section, List<T> items, System.Func<T, string[]> cells)
		{
			section.AddParagraph().Format.SpaceBefore = "0.5cm";
			Table table = section.AddTable();
			table.Borders.Width = 0.5;
			foreach (var width in new[] { "9cm", "2cm", "3cm", "3cm" })
			{
				table.AddColumn(width);
			}
			Row header = table.AddRow();
			header.HeadingFormat = true;
			header.Format.Font.Bold = true;
			string[] names = { settings.LineItemsTableDescriptionColumnName ?? "Description", settings.LineItemsTableQuantityColumnName ?? "Quantity",
				settings.LineitemsTableUnitPriceColumnName ?? "Unit Price", settings.LineItemsTableAmountColumnName ?? "Amount" };
			for (int i = 0; i < names.Length; i++)
			{
				header.Cells[i].AddParagraph(names[i]);
			}
			foreach (var item in items)
			{
				Row row = table.AddRow();
				string[] values = cells(item);
				for (int i = 0; i < values.Length; i++)
				{
					row.Cells[i].AddParagraph(values[i] ?? string.Empty);
				}
			}
		}

		/// <summary>
		/// Puts the currency symbol directly before the amount with no space and formats the amount
		/// with N2 in the current culture. For example, "$" and 1234.5 give "$1,234.50" under
		/// en-US. A null symbol prints nothing.
		/// </summary>
		private string Money(decimal amount)
		{
			return string.Format("{0}{1:N2}", data.CurrencySymbol, amount);
		}

		/// <summary>
		/// Yields lazily and keeps lines made only of whitespace. Only null and empty strings are
		/// skipped.
		/// </summary>
		private static IEnumerable<string> NonEmpty(params string[] lines)
		{
			foreach (var line in lines)
			{
				if (!string.IsNullOrEmpty(line)) yield return line;
			}
		}
	}
}

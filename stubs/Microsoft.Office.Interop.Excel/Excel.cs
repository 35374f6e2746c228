// Stand-in for the Excel COM interop (Microsoft.Office.Interop.Excel): there is no Excel here, so an
// Application opens, copies and saves .xlsx workbooks with ClosedXML. Windows-style paths are accepted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlMacintosh = 1, xlWindows = 2, xlMSDOS = 3 }

    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks : IEnumerable
    {
        private readonly List<Workbook> open = new List<Workbook>();

        internal static string LocalPath(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

        /// <summary>A new workbook; as in Excel, Add(1) or no template gives one empty worksheet.</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored, unlike Excel, which builds the new workbook from a template
            // file when one is named.
            var book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            var wb = new Workbook(book, this);
            open.Add(wb);
            return wb;
        }

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            // ReadOnly, Password and the other options are ignored here; Excel honours them when
            // opening.
            var wb = new Workbook(new XLWorkbook(LocalPath(Filename)), this);
            open.Add(wb);
            return wb;
        }

        internal void Closed(Workbook wb) => open.Remove(wb);

        public int Count => open.Count;

        public IEnumerator GetEnumerator() => open.ToList().GetEnumerator();
    }

    public class Workbook
    {
        private readonly Workbooks owner;

        internal Workbook(XLWorkbook book, Workbooks owner)
        {
            Book = book;
            this.owner = owner;
        }

        internal XLWorkbook Book { get; }

        public Sheets Sheets => new Sheets(this);
        public Sheets Worksheets => new Sheets(this);

        /// <summary>Saves as .xlsx; a name without an extension gets ".xlsx", as Excel's default format does.</summary>
        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            // FileFormat is ignored and the book is always written as .xlsx, unlike Excel, which
            // saves in the format asked for.
            var path = Workbooks.LocalPath(Filename.ToString());
            if (string.IsNullOrEmpty(Path.GetExtension(path))) path += ".xlsx";
            Book.SaveAs(path);
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            owner.Closed(this);
            Book.Dispose();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook) { this.workbook = workbook; }

        public int Count => workbook.Book.Worksheets.Count;

        /// <summary>A sheet by its 1-based position or by its name.</summary>
        public object this[object Index] => new Worksheet(Index is string name
            ? workbook.Book.Worksheet(name)
            : workbook.Book.Worksheet(Convert.ToInt32(Index)), workbook);

        public IEnumerator GetEnumerator() => workbook.Book.Worksheets.Select(w => new Worksheet(w, workbook)).ToList().GetEnumerator();
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet, Workbook workbook)
        {
            Sheet = sheet;
            Parent = workbook;
        }

        internal IXLWorksheet Sheet { get; }
        public Workbook Parent { get; }

        public string Name
        {
            get => Sheet.Name;
            set => Sheet.Name = value;
        }

        /// <summary>Copies this sheet, with its name, in front of Before (a sheet of this or another workbook).</summary>
        public void Copy(object Before = null, object After = null)
        {
            // With neither Before nor After given, target is null and the next line throws,
            // whereas Excel copies the sheet into a new workbook.
            var target = (Worksheet)(Before ?? After);
            var position = Before != null ? target.Sheet.Position : target.Sheet.Position + 1;
            var name = Sheet.Name;
            if (target.Parent.Book.Worksheets.Contains(name)) name = name + " (2)";
            Sheet.CopyTo(target.Parent.Book, name, position);
        }
    }
}

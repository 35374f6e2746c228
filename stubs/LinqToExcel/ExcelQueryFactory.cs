// Stand-in for LinqToExcel: ExcelQueryFactory.Worksheet<T>(name) reads the named worksheet of an .xlsx
// file with ClosedXML; the first row holds the column headers, each further non-empty row becomes a T
// whose properties are filled from the column named by their [ExcelColumn] (else by the property name).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using LinqToExcel.Attributes;

namespace LinqToExcel.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExcelColumnAttribute : Attribute
    {
        public ExcelColumnAttribute(string columnName) { ColumnName = columnName; }
        public string ColumnName { get; }
    }
}

namespace LinqToExcel
{
    public class ExcelQueryFactory
    {
        public ExcelQueryFactory() { }

        public ExcelQueryFactory(string fileName) { FileName = fileName; }

        public string FileName { get; set; }

        /// <summary>
        /// The whole sheet is read and converted right here and handed back as an in-memory list,
        /// whereas LinqToExcel builds a query that reads the file only when enumerated; this means
        /// later changes to the file are not seen.
        /// </summary>
        public IQueryable<T> Worksheet<T>(string worksheetName) where T : new()
        {
            using (var book = new XLWorkbook(LocalPath()))
            {
                var sheet = book.Worksheets.FirstOrDefault(w => string.Equals(w.Name, worksheetName, StringComparison.OrdinalIgnoreCase))
                            ?? throw new ArgumentException($"Worksheet '{worksheetName}' was not found in {FileName}.");
                return Read<T>(sheet).AsQueryable();
            }
        }

        public IQueryable<T> Worksheet<T>() where T : new()
        {
            using (var book = new XLWorkbook(LocalPath()))
                return Read<T>(book.Worksheet(1)).AsQueryable();
        }

        /// <summary>The file as Windows would find it: '\' separators, name matched ignoring case.</summary>
        private string LocalPath()
        {
            var path = FileName.Replace('\\', Path.DirectorySeparatorChar);
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            return File.Exists(path) || !Directory.Exists(dir) ? path
                : Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)) ?? path;
        }

        private static System.Collections.Generic.List<T> Read<T>(IXLWorksheet sheet) where T : new()
        {
            var range = sheet.RangeUsed();
            var rows = new System.Collections.Generic.List<T>();
            if (range == null) return rows;
            var header = range.FirstRow().Cells().ToDictionary(c => c.GetString().Trim(), c => c.Address.ColumnNumber, StringComparer.OrdinalIgnoreCase);
            var columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite)
                .Select(p => new { Property = p, Name = p.GetCustomAttribute<ExcelColumnAttribute>()?.ColumnName ?? p.Name })
                .Where(c => header.ContainsKey(c.Name)).ToList();
            foreach (var row in range.RowsUsed().Skip(1))
            {
                var item = new T();
                foreach (var c in columns)
                    c.Property.SetValue(item, Convert(sheet.Cell(row.RowNumber(), header[c.Name]), c.Property.PropertyType));
                rows.Add(item);
            }
            return rows;
        }

        private static object Convert(IXLCell cell, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var value = cell.Value;
            if (value == null || (value is string s && s.Trim().Length == 0))
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target == typeof(string)) return cell.GetFormattedString();
            if (target == typeof(bool) && value is string b) return bool.Parse(b.Trim());
            if (target == typeof(DateTime) && value is double d) return DateTime.FromOADate(d);
            if (target == typeof(DateTime) && value is string t) return DateTime.Parse(t, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}

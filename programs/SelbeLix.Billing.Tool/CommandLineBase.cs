/*
 * Shared base for the tool's command classes. It provides switches that choose between table and
 * CSV output, a replaceable text writer, and helpers that print objects through reflection.
 * Process routes a sequence either to PrintTable or to ExportCSV, whose rows then go to the writer
 * or to a file. The static Log and prompt helpers write to the console directly and restore its
 * colour.
 */
using SelbeLix.Common.CommandLineParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelbeLix.Billing.Tool
{
    public class CommandLineBase : ICommandLine
    {
        #region Properties

        [CommandLineSwitch]
        public bool IsSkipPrompts { get; set; }

        [CommandLineSwitch]
        public bool ExportToCsv { get; set; }

        [CommandLineSwitch]
        public string ExportToFileName { get; set; }

        public List<CommandMethod> Methods { get; set; }

        public List<Switch> Switches { get; set; }

        /// <summary>
        /// Created lazily as a ConsoleWriter on first read unless one was assigned. Setting it to
        /// null makes the next read create a new ConsoleWriter.
        /// </summary>
        public TextWriter Writer
        {
            get { return writer ?? (writer = new ConsoleWriter()); }
            set { writer = value; }
        }

        private TextWriter writer = null;

        #endregion



        /// <summary>
        /// With ExportToCsv set, rows go to ExportToFileName when it is non-empty and to Writer
        /// otherwise. Without it, the title and a per-object listing are printed and the file-name
        /// switch is ignored.
        /// </summary>
        public void Process<T>(string title, IEnumerable<T> data, params string[] ignoreProps)
        {
            if (ExportToCsv)
            {
                IEnumerable<string> result = ExportCSV(data, ignoreProps);
                if (!string.IsNullOrEmpty(ExportToFileName))
                {
                    Print(result, ExportToFileName);
                }
                else
                {
                    Print(result);
                }
            }
            else
            {
                PrintTable(title, data, ignoreProps);
            }
        }

        #region Print
        public void PrintTable<T>(string title, IEnumerable<T> list, params string[] ignoreProps)
        {
            // Properties are reflected once per call and reused for every object in the list.
            PropertyInfo[] props = GetReadableProperties<T>();
            Writer.WriteLine(title);

            foreach (T listObj in list)
            {
                PrintTable<T>(listObj, props, ignoreProps);
            }
        }

        /// <summary>
        /// Prints one line per readable public property not named in ignoreProps: the name, a tab,
        /// then the value. String values are quoted and nulls print as empty, so a string Name of
        /// abc prints as Name, a tab and "abc". A 70-dash line and a blank line close each object.
        /// </summary>
        public void PrintTable<T>(T listObj, PropertyInfo[] props = null, params string[] ignoreProps)
        {
            if (props == null)
            {
                props = GetReadableProperties<T>();
            }

            foreach (PropertyInfo p in props.Where(p => !ignoreProps.Contains(p.Name)))
            {
                object pObj = p.GetValue(listObj);
                if (p.PropertyType == typeof(string))
                {
                    Writer.WriteLine("{0}:\t\"{1}\"", p.Name, pObj != null ? pObj.ToString() : "");
                }
                else
                {
                    Writer.WriteLine("{0}:\t{1}", p.Name, pObj != null ? pObj.ToString() : "");
                }
            }

            Writer.WriteLine(new string('-', 70) + Environment.NewLine);
        }

        private static PropertyInfo[] GetReadableProperties<T>()
        {
            // Keeps public instance properties that have a getter. Reflection does not guarantee
            // property order, so columns follow whatever order GetProperties returns.
            return typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead).ToArray();
        }

        /// <summary>
        /// An iterator, so nothing is computed until the caller enumerates it. The heading puts a
        /// comma after every kept name, while a row adds one after each field except at the last
        /// property index. With properties A, B, C and none ignored, the heading is A,B,C, and a
        /// row is a,b,c. Ignoring C gives A,B, and a,b, alike.
        /// </summary>
        public IEnumerable<string> ExportCSV<T>(IEnumerable<T> list, params string[] ignoreProps)
        {
            PropertyInfo[] props = GetReadableProperties<T>();

            var heading = "";
            foreach (PropertyInfo p in props.Where(p => !ignoreProps.Contains(p.Name)))
            {
                heading += p.Name + ",";
            }
            yield return heading;

            foreach (T listObj in list)
            {
                var row = "";
                for (int i = 0; i < props.Length; i++)
                {
                    PropertyInfo p = props[i];
                    if (ignoreProps.Contains(p.Name)) continue;

                    object pObj = p.GetValue(listObj);

                    if (p.PropertyType == typeof(string))
                        row += string.Format("\"{0}\"", pObj != null ? pObj.ToString() : "");
                    else
                        row += pObj != null ? pObj.ToString() : "";

                    if (i < props.Length - 1) { row += ","; }
                }

                yield return row;
            }
        }

        public void Print(IEnumerable<string> rows)
        {
            foreach (var item in rows)
            {
                Writer.WriteLine(item);
            }
        }

        /// <summary>
        /// Any existing file is deleted and an empty one created, then rows are appended. Because
        /// ExportCSV is lazy, rows are produced inside the write loop, between the start and end
        /// messages. rowCount counts every row written, the CSV heading included.
        /// </summary>
        public void Print(IEnumerable<string> rows, string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            using (var f = File.Create(fileName)) { f.Close(); }

            System.Console.ForegroundColor = ConsoleColor.Green;
            Writer.WriteLine("Exporting to File: '{0}'. Start: {1}", fileName, DateTime.Now);

            int rowCount = 0;
            using (StreamWriter file = new StreamWriter(fileName, true))
            {
                foreach (var item in rows)
                {
                    file.WriteLine(item);
                    rowCount++;
                }
            }

            Writer.WriteLine("Export Completed. Total Rows: {0}, End: {1}", rowCount, DateTime.Now);
            Console.ResetColor();
        }

        /// <summary>
        /// Writes the message in fgColor, then restores the colour that was active before, so the
        /// caller's colour is unchanged. No newline is added when addNewLine is false.
        /// </summary>
        public static void Log(string message, ConsoleColor fgColor = ConsoleColor.White, bool addNewLine = true)
        {
            var oldColor = Console.ForegroundColor;

            if (oldColor != fgColor) Console.ForegroundColor = fgColor;

            Console.Write(message);
            if (addNewLine) { Console.WriteLine(); }

            Console.ForegroundColor = oldColor;
        }

        /// <summary>
        /// Prints the prompt without a newline and waits for a single key; PressEnterToContinue
        /// waits for a whole line instead.
        /// </summary>
        public static void PressAKeyToContinue(string message, ConsoleColor fgColor = ConsoleColor.White)
        {
            Log(message, fgColor, false);
            Console.ReadKey();
        }

        public static void PressEnterToContinue(string message, ConsoleColor fgColor = ConsoleColor.White)
        {
            Log(message, fgColor, false);
            Console.ReadLine();
        }
        #endregion
    }
}

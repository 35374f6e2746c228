/*
 * Maps meter IDs to descriptive meter records read from a comma-separated file. The Cached
 * property loads AzureStackMeters.csv on first access and keeps the result. Get looks an ID up in
 * that cache and falls back to an empty record. LoadFromCsv does the parsing and can also be
 * called directly for another file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class AzureStackMeterInfo
    {
        private static Dictionary<string, AzureStackMeterInfo> _cached;
        public static Dictionary<string, AzureStackMeterInfo> Cached
        {
            get
            {
                if (_cached == null)
                {
                    // The relative path resolves against the current directory. A missing file
                    // yields an empty dictionary, which is cached like any other, so the file is
                    // not checked again later.
                    _cached = LoadFromCsv(@"AzureStackMeters.csv");
                }

                return _cached;
            }
        }

        public string ResourceProvider { get; set; }

        public string MeterId { get; set; }

        public string MeterName { get; set; }

        public string Unit { get; set; }

        public string AdditionalInfo { get; set; }


        /// <summary>
        /// Never returns null: an unknown ID gives a new record whose properties are all null.
        /// </summary>
        public static AzureStackMeterInfo Get(string meterId)
        {
            if (Cached != null && Cached.ContainsKey(meterId))
            {
                return Cached[meterId];
            }

            return new AzureStackMeterInfo();
        }

        public static Dictionary<string, AzureStackMeterInfo> LoadFromCsv(string csvFile, bool isContainsHeader = true)
        {
            // Keys compare without case, so "ABC" and "abc" are the same meter ID.
            var cachedDict = new Dictionary<string, AzureStackMeterInfo>(StringComparer.InvariantCultureIgnoreCase);

            if (!File.Exists(csvFile))
            {
                return cachedDict;
            }

            using (var reader = new StreamReader(csvFile))
            {
                var isHeader = true;
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    // Only the very first line is skipped as a header, and only when
                    // isContainsHeader is true.
                    if (isHeader && isContainsHeader)
                    {
                        isHeader = false;
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    var lineParts = line.Split(new char[] { ',' }, options: StringSplitOptions.None);

                    // Rows with fewer than five fields are dropped, and fields past the fifth are
                    // ignored.
                    if (lineParts.Length < 5)
                    {
                        continue;
                    }

                    // Add throws when a second row has the same meter ID (compared without case),
                    // and the exception propagates out of LoadFromCsv and Cached.
                    cachedDict.Add(lineParts[1],
                        new AzureStackMeterInfo()
                        {
                            ResourceProvider = lineParts[0],
                            MeterId = lineParts[1],
                            MeterName = lineParts[2],
                            Unit = lineParts[3],
                            AdditionalInfo = lineParts[4]
                        });

                }
            }

            return cachedDict;
        }
    }


}

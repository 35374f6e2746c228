/*
 * Reads a delimited sample file into SimulationUsageRecord objects, one per non-empty line after
 * the header row. Cells are mapped to fields by fixed positions. The Properties and Resources
 * cells are parsed as JSON string dictionaries unless they hold the literal NULL.
 */
using System.IO;

using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Common.SharedUtils
{
	public class UsageRecordCsvHelper
    {
	    private readonly string _delim = ";";

		public UsageRecordCsvHelper(string delim)
		{
			_delim = delim;
		}

		public System.Collections.Generic.List<SimulationUsageRecord> ReadSampleRecords(string fileName)
		{
			string[] lines = File.ReadAllLines(fileName);
			string header = lines[0];

			// Positions are fixed whatever the header says, so every data line must keep this cell
			// order; for example, cell 3 is always read as Properties.
			System.Collections.Generic.Dictionary<string, int> columns = new System.Collections.Generic.Dictionary<string, int>()
			{
				{ "ProviderName", 0 },
				{ "ServiceType", 1 },
				{ "ResourceId", 2 },
				{ "Properties", 3 },
				{ "Resources", 4 } ,
				{ "StartTimeOffset", 5 } ,
				{ "EndTimeOffset", 6 } 
			};

		    var usageRecords = new System.Collections.Generic.List<SimulationUsageRecord>();
            // Starting at 1 skips the header row; an empty file already fails at lines[0] with an
            // index error.
            for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				if (string.IsNullOrEmpty(line))
					continue;

				var cells = line.SplitX(_delim);
				System.Collections.Generic.IDictionary<string, string> properties = null; 
				System.Collections.Generic.IDictionary<string, string> resources = null;
				// A cell holding exactly NULL leaves the dictionary null on the record; any other
				// value must be a JSON object whose values deserialize as strings.
				if (cells[columns["Properties"]] != "NULL")
					properties =
						Newtonsoft.Json.JsonConvert.DeserializeObject<
							System.Collections.Generic.IDictionary<string, string>>(cells[columns["Properties"]]);

				if (cells[columns["Resources"]] != "NULL")
					resources =
						Newtonsoft.Json.JsonConvert.DeserializeObject<
							System.Collections.Generic.IDictionary<string, string>>(cells[columns["Resources"]]);

				SimulationUsageRecord usageRecord = new SimulationUsageRecord()
				{
					ResourceId = cells[columns["ResourceId"]],
					ProviderName = cells[columns["ProviderName"]],
					ServiceType = cells[columns["ServiceType"]],
					Resources = resources,
					Properties = properties,
					StartTimeOffset = cells[columns["StartTimeOffset"]],
					EndTimeOffset = cells[columns["EndTimeOffset"]],

				};
			    usageRecords.Add(usageRecord);
			}

			return usageRecords;
		}
    }
}

/*
 * Pairs a file name with raw bytes. The two-argument constructor stores the given array reference
 * itself.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class CsvDataOut
    {
        public CsvDataOut() { }

        public CsvDataOut(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }
}

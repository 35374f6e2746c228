/*
 * Quota record contract holding only a read-write integer Id.
 */
namespace SelbeLix.WAP.VConnect.IData
{
    public interface IQuotaData
    {
        int Id
        {
            get; set;
        }
    }
}

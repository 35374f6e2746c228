/*
 * Carries the raw bytes of an uploaded file.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class UploadFileContent
    {
        public byte[] Content { get; set; }
    }
}

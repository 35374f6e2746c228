namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    /// <summary>
    /// Product names the scheduled tasks report under.
    /// </summary>
    public static class EsaProductName
    {
        public static string DayDream_VConnect()
        {
            return "VConnect";
        }
    }
}

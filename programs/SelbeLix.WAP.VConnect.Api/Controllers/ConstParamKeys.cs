namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Names of the parameters the controllers hand to the services.
    /// </summary>
    public static class ConstParamKeys
    {
        public const string WapUsername = "WapUsername";
    }
}

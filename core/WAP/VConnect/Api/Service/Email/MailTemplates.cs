namespace SelbeLix.WAP.VConnect.Api.Service.Email
{
    /// <summary>
    /// File names of the VM lifecycle mail templates, read by MailBodyGenerator from the EmailTemplates folder.
    /// </summary>
    public static class MailTemplates
    {
        public const string VM_NoExpirationTemplateName = "VM_NoExpiration.html";
        public const string VM_RenewedTemplateName = "VM_Renewed.html";
        public const string VM_ExpiryWarningTemplateName = "VM_ExpiryWarning.html";
        public const string VM_ExpiredTemplateName = "VM_Expired.html";
        public const string VM_DecomWarningTemplateName = "VM_DecomWarning.html";
        public const string VM_DecomTemplateName = "VM_Decom.html";
    }
}

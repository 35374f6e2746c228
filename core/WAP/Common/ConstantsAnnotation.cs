namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// The deployment requests' licensed feature and the request form fields their edits and
    /// attachments update (the compute fields are the ones the request's form was created with).
    /// </summary>
    public static class ConstantsAnnotation
    {
        public const string RES_MANAGEMENT_KEY = VConnectConstants.RequestManagementServiceFeature;
        public const string COMPUTE_INSTANCE_INFO = RequestFormFieldsConstants.ComputeInstances;
        public const string COMPUTE_TOTAL_PRICE_FIELD = RequestFormFieldsConstants.EstimatedTotalCost;
        public const string DYNAMIC_DOCUMENT_ID = "Document Id";
        public const string DYNAMIC_DOCUMENT_LINK = "Document Link";
    }
}

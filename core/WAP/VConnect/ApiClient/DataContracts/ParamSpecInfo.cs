namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// A stored parameter specification as listed for a connection type.
    /// </summary>
    public class ParamSpecInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ConnectionTypeHint { get; set; }

        public string OsTypeHint { get; set; }

        /// <summary>
        /// The spec's parameter definition, which VMTemplateDefsService fills with static IP pools.
        /// </summary>
        public SelbeLix.WAP.Common.ParamDef ParamDef { get; set; }
    }
}

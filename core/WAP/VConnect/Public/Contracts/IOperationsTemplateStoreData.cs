namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;

    /// <summary>
    /// Operation templates stored in the db.
    /// </summary>
    public interface IOperationsTemplateStoreData
    {
        /// <summary>
        /// Identity of this data item.
        /// </summary>
        int OperationTemplateId { get; set; }

        /// <summary>
        /// Template name is same as the operationId field in the actual json.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Date when this template was created.
        /// </summary>
        DateTime? CreatedTime { get; set; }

        /// <summary>
        /// Date when this template was updated the last time.
        /// </summary>
        DateTime? UpdatedTime { get; set; }

        /// <summary>
        /// JSON representation of the operation template.
        /// </summary>
        string TemplateJson { get; set; }

        /// <summary>
        /// Path to the file on disk.
        /// </summary>
        string TemplatePath { get; set; }
    }
}

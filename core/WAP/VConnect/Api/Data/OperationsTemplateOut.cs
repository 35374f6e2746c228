/*
 * Extends OperationsTemplate with four properties that hide the base properties of the same name,
 * plus a write-only property that fills those four from a stored template. Only callers typed as
 * OperationsTemplateOut read the hiding properties, and the timestamps come only from the base
 * class.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    public class OperationsTemplateOut : OperationsTemplate
    {
        /// <summary>
        /// These use new rather than override, so code that reads this object through
        /// OperationsTemplate or IOperationsTemplateStoreData gets the base values, which the
        /// setter below never writes.
        /// </summary>
        public new int OperationTemplateId
        {
            get;
            set;
        }
        public new String Name
        {
            get;
            set;
        }
        public new String TemplateJson
        {
            get;
            set;
        }
        public new String TemplatePath
        {
            get;
            set;
        }

        public OperationsTemplateOut() : base() { }

        /// <summary>
        /// Fills this copy from a stored template, as GetOperationTemplate copies it.
        /// </summary>
        public Public.Contracts.IOperationsTemplateStoreData OperationsTemplateData
        {
            set
            {
                // A null value throws here on the first read, and CreatedTime and UpdatedTime are
                // not copied.
                OperationTemplateId = value.OperationTemplateId;
                Name = value.Name;
                TemplateJson = value.TemplateJson;
                TemplatePath = value.TemplatePath;
            }
        }
    }
}

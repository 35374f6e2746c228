/*
 * Carries the same six settable properties of the stored-template contract as OperationsTemplate,
 * as a separate type, since neither class derives from the other. Its second constructor builds an
 * instance from any IOperationsTemplateStoreData.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    public class OperationsTemplateIn : IOperationsTemplateStoreData
    {
        public int OperationTemplateId
        {
            get;
            set;
        }
        public String Name
        {
            get;
            set;
        }
        public DateTime? CreatedTime
        {
            get;
            set;
        }
        public DateTime? UpdatedTime
        {
            get;
            set;
        }
        public String TemplateJson
        {
            get;
            set;
        }
        public String TemplatePath
        {
            get;
            set;
        }

        public OperationsTemplateIn() { }

        public OperationsTemplateIn(IOperationsTemplateStoreData data) : this()
        {
            // This is the same mapping step as in OperationsTemplate, but DataMapper.Map is given
            // OperationsTemplateIn as the target type.
            DataMapper.Map<IOperationsTemplateStoreData, OperationsTemplateIn>(data, this);
        }
    }
}

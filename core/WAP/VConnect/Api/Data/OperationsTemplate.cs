/*
 * Holds one stored operations template as plain settable properties that match
 * IOperationsTemplateStoreData, so it can be used wherever that contract is expected. A second
 * constructor builds a new instance from any other implementation of the contract.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    public class OperationsTemplate : IOperationsTemplateStoreData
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

        public OperationsTemplate() { }

        public OperationsTemplate(IOperationsTemplateStoreData data) : this()
        {
            // The source and this instance are passed to DataMapper.Map, with this instance as the
            // target, after the empty constructor has run.
            DataMapper.Map<IOperationsTemplateStoreData, OperationsTemplate>(data, this);
        }
    }
}

/*
 * Defines the stored form of an operations template: an id, a name, optional timestamps, the
 * template's JSON text and a path.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public interface IOperationsTemplateStoreData
    {
        int OperationTemplateId
        {
            get;
            set;
        }
        String Name
        {
            get;
            set;
        }
        /// <summary>
        /// Both timestamps are nullable, so a record may carry neither.
        /// </summary>
        DateTime? CreatedTime
        {
            get;
            set;
        }
        DateTime? UpdatedTime
        {
            get;
            set;
        }
        String TemplateJson
        {
            get;
            set;
        }
        String TemplatePath
        {
            get;
            set;
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SelbeLix.Infra.Operations.Common.Helpers;

namespace SelbeLix.Infra.Operations.Common
{
    public enum OperationTemplateItemType
    {
        Default = 0,
        Single = 1,
        Sequential = 2,
        Required = 3
    }

    /// <summary>
    /// One step of an operation template: which operation, from which provider, with which parameters.
    /// </summary>
    public class OperationTemplateItem
    {
        public OperationTemplateItem()
        {
            Params = new JsonParameters();
            MaxRetryAttempts = 3;
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public string Desc { get; set; }
        public string Provider { get; set; }
        public OperationTemplateItemType Type { get; set; }
        public int MaxRetryAttempts { get; set; }
        public JsonParameters Params { get; set; }
    }

    /// <summary>
    /// An ordered list of operations, stored with a deployment as JSON.
    /// </summary>
    public class OperationTemplate
    {
        public OperationTemplate()
        {
            Operations = new List<OperationTemplateItem>();
        }

        public string Name { get; set; }
        public List<OperationTemplateItem> Operations { get; set; }

        public static OperationTemplate Load(string operationTemplateJson)
        {
            return JsonConvert.DeserializeObject<OperationTemplate>(operationTemplateJson);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(new OperationTemplate { Name = Name, Operations = Operations });
        }
    }

    /// <summary>
    /// A template written in code: the subclass's properties become the deployment's input parameters
    /// and AddDefaultOperationTemplateItems adds its steps when the template is first serialised.
    /// </summary>
    public abstract class BaseOperationTemplate : OperationTemplate
    {
        private bool _defaultItemsAdded;

        protected BaseOperationTemplate()
        {
        }

        protected BaseOperationTemplate(string operationsTemplateJson)
        {
            if (!string.IsNullOrEmpty(operationsTemplateJson))
            {
                var template = Load(operationsTemplateJson);
                Name = template.Name;
                Operations = template.Operations ?? Operations;
            }
        }

        /// <summary>
        /// Reads the template file from the application folder's sub-folder, when there is one.
        /// </summary>
        protected BaseOperationTemplate(string templatesSubLookupPath, string operationTemplateFileName)
            : this(string.IsNullOrEmpty(operationTemplateFileName) ? null : SelbeLix.WAP.Common.Utils.GetOperationTemplateFromFile(operationTemplateFileName,
                AppDomain.CurrentDomain.BaseDirectory, new[] { templatesSubLookupPath ?? string.Empty }))
        {
        }

        public abstract IDeploymentData GetDeploymentData();

        protected virtual void AddDefaultOperationTemplateItems()
        {
        }

        protected JsonParameters GetInputProperties()
        {
            return DataMapper.GetInputProperties(this, typeof(BaseOperationTemplate));
        }

        public override string ToString()
        {
            if (!_defaultItemsAdded)
            {
                _defaultItemsAdded = true;
                AddDefaultOperationTemplateItems();
            }

            return base.ToString();
        }
    }
}

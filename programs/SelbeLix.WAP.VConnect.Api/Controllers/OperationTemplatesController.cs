/*
 * Exposes HTTP endpoints to get, list, update, add and delete operation templates. Each one hands
 * the work to an OperationsTemplateStoreService built from the controller's RepositoryFactory.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Collections.Generic;
using System.Web.Http;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class OperationTemplatesController : VConnectCommonController
    {

        public OperationTemplatesController() { }

        /// <summary>
        /// A new service is created for every action, so no service state carries over between
        /// requests.
        /// </summary>
        private OperationsTemplateStoreService GetService()
        {
            return new OperationsTemplateStoreService(RepositoryFactory);
        }

        [HttpGet]
        [ActionName("Get")]
        public OperationsTemplateOut Get(int opId)
        {
            return GetService().GetOperationTemplatesJSON(opId);
        }

        [ActionName("List")]
        [HttpGet]
        public List<OperationsTemplateOut> List()
        {
            return GetService().ListOperationTemplatesJSON();
        }


        [HttpPut]
        public int Update(OperationsTemplateStoreData data)
        {
            return GetService().UpdateOperationTemplatesJSON((data));
        }

        [HttpPost]
        public void Add(OperationsTemplateStoreData file)
        {
            // Only Name, TemplateJson and OperationTemplateId are copied from the request body, so
            // any other field it carries is not passed on to the service.
            var opFile = new OperationsTemplateStoreData
            {
                Name = file.Name,
                TemplateJson = file.TemplateJson,
                OperationTemplateId = file.OperationTemplateId
            };
            GetService().AddOperationTemplateJSON(opFile);
        }

        [HttpDelete]
        [ActionName("Delete")]
        public void Delete(int opId)
        {
            GetService().DeleteOperationTemplateJSON(opId);          
        }
    }
}

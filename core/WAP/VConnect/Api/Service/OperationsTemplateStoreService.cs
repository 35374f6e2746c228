/*
 * Stores, removes, reads, updates and lists operation templates through the repository. Each
 * method creates its own repository from the factory and disposes it before returning, so calls
 * share no state. The writing methods call SaveChanges right after their change, so the change is
 * saved with that same repository.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.Api.Service
{
	public class OperationsTemplateStoreService
	{
		private readonly IVConnectRepositoryFactory _repositoryFactory;

		public OperationsTemplateStoreService(IVConnectRepositoryFactory repositoryFactory)
		{
			_repositoryFactory = repositoryFactory;
		}

		public void AddOperationTemplateJSON(Data.OperationsTemplateStoreData operationdata)
		{
			using (var repository = _repositoryFactory.Create())
			{
				repository.AddOperationTemplate(operationdata);
				repository.SaveChanges();
			}
		}

		public void DeleteOperationTemplateJSON(int opId)
		{
			using (var repository = _repositoryFactory.Create())
			{
				repository.RemoveOperationTemplateJson(opId);
				repository.SaveChanges();
			}
		}

		public OperationsTemplateOut GetOperationTemplatesJSON(int opId)
		{
			using (var repository = _repositoryFactory.Create())
			{
				return repository.GetOperationTemplate(opId);
			}
		}

		public int UpdateOperationTemplatesJSON(Data.OperationsTemplateStoreData data)
		{
			using (var repository = _repositoryFactory.Create())
			{
				// The repository's return value is captured before SaveChanges and returned as is,
				// so it is the result of the update call, not of the save.
				var retVal = repository.UpdateOperationTemplate(data);
				repository.SaveChanges();
				return retVal;
			}
		}

		public List<OperationsTemplateOut> ListOperationTemplatesJSON()
		{
			var retVal = new List<OperationsTemplateOut>();
			using (var repository = _repositoryFactory.Create())
			{
				// ToList runs the listing while the repository is still open; each stored item is
				// then wrapped in an OperationsTemplateOut in memory.
				retVal = repository.ListOperationTemplate().ToList().Select(o => new OperationsTemplateOut { OperationsTemplateData = o }).ToList();
			}
			return retVal;
		}
	}
}

using System;
using System.Data.Entity;

namespace SelbeLix.Infra.Operations.Persistence.Sql
{
	/// <summary>
	/// Implementations hold a database session; dispose each one when its unit of work ends.
	/// </summary>
	public interface IOperationsDBContext : IDisposable
	{
        DbSet<DeploymentData> Deployments { get; set; }
        DbSet<OperationData> Operations { get; set; }
		int SaveChanges();

        DeploymentData AddDeployment(DeploymentData data);
	}
	
	public interface IOperationsDBContextFactory
	{
		/// <summary>
		/// Each call returns a new session that the caller owns and must dispose.
		/// </summary>
		IOperationsDBContext Create();
	}
}

/*
 * Declares a disposable Entity Framework context over deployment and operation records, and a
 * factory that hands out such contexts.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace SelbeLix.Infra.Operations.Persistence.Sql
{
	public interface IOperationsDBContext : IDisposable
	{
        DbSet<DeploymentData> Deployments { get; set; }
        DbSet<OperationData> Operations { get; set; }
		int SaveChanges();

        DeploymentData AddDeployment(DeploymentData data);

        /// <summary>
        /// Returns Entity Framework's change-tracking entry for an entity, through which callers
        /// can read or change its tracked state.
        /// </summary>
        DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;
	}
	
	public interface IOperationsDBContextFactory
	{
		IOperationsDBContext Create();
	}
}

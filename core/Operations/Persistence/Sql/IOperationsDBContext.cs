/*
 * Entity Framework context abstraction for operations data: deployment, operation and request sets
 * plus call-log helpers; the factory yields disposable contexts, so callers own and dispose each
 * one.
 */
using SelbeLix.Operations.Persistence.Sql.DataModel;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace SelbeLix.Operations.Persistence.Sql
{
    public interface IOperationsDBContext:IDisposable
    {
        DbSet<DeploymentData> Deployments { get; set; }

        DbSet<OperationData> Operations { get; set; }

        DbSet<DeploymentRequestData> DeploymentRequests { get; set; }

        void AddCallLogData(DeploymentData data, string message);

        void PurgeCallLogs(DateTime fromDate);

        DeploymentData AddDeployment(DeploymentData data);

        int SaveChanges();

        /// <summary>
        /// Gives the tracking entry, letting callers adjust entity state before SaveChanges.
        /// </summary>
        DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;
    }

    public interface IOperationsDBContextFactory
    {
        IOperationsDBContext Create();
    }
}

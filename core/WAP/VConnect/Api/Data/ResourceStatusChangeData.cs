/*
 * Entity recording a resource's operation status and config status from StartTime, with a nullable
 * EndTime. There is no Key attribute, so Entity Framework's naming convention makes Id the key.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{

    [Table("ResourceStatusChanges")]
    public class ResourceStatusChangeData
    {
        public int Id { get; set; }

        public int ResourceConfigId { get; set; }

        public ResourceConfigOperationStatus ResourceStatus { get; set; }

        public ResourceConfigStatusType ResourceConfigStatus { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }
    }
}

/*
 * Holds the migration tables. A plan groups phases, targets and sources through a nullable plan
 * id, so each of them can also exist without a plan. Targets and sources can be filled from a
 * discovered resource through DataMapper. Each of them counts as managed exactly when it carries a
 * managed resource id. The enum columns on targets have string twins whose setters parse text back
 * into the enum.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data.Migration
{
    [Table("MigrationPhases")]
    public class MigrationPhaseData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [MaxLength(128)]
        public string PhaseName { get; set; }

        public long? MigrationPlanId { get; set; }
        [ForeignKey(nameof(MigrationPlanId))]
        public virtual MigrationPlanData MigrationPlan { get; set; }

        [MaxLength]
        public string OperationTemplateJson { get; set; }

        [MaxLength]
        public string InputParametersJson { get; set; }

        [NotMapped]
        public JsonParameters InputParameters
        {
            // The getter builds a new JsonParameters from InputParametersJson on every read.
            // Changing the returned object therefore changes nothing stored, so assign it back to
            // keep the change.
            get { return new JsonParameters(this.InputParametersJson); }
            set
            {
                // Assigning null is ignored and keeps the previous JSON, so this property can
                // never clear InputParametersJson; set that string directly instead.
                if (value != null)
                {
                    this.InputParametersJson = value.ToString();
                }
            }
        }

        public DateTime CreatedDate { get; set; }

        public long? MigrationDeploymentId { get; set; }

        public MigrationPhaseData()
        {
            this.CreatedDate = DateTime.UtcNow;
        }
    }

    [Table("MigrationPlans")]
    public class MigrationPlanData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [MaxLength(128)]
        public string Name { get; set; }
        [MaxLength(512)]
        public string Description { get; set; }        
        public DateTime CreatedDate { get; set; }
        public MigrationPlanData()
        {
            this.CreatedDate = DateTime.UtcNow;
        }
    }

    [Table("MigrationTargets")]
    public class MigrationTargetData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public DateTime CreatedDate { get; set; }

        #region target resource info
        [MaxLength(256)]
        public string ResourceName { get; set; }

        public ResourceConfigType ResourceType { get; set; }

        /// <summary>
        /// Reading returns the enum name. Writing parses with Enum.TryParse, which is
        /// case-sensitive here and also accepts numeric text, for example "1" stores the value 1.
        /// Null or unparsable text leaves ResourceType unchanged and raises no error.
        /// </summary>
        [MaxLength(128)]
        public string ResourceTypeString
        {
            get
            {
                return ResourceType.ToString();
            }
            set
            {
                ResourceConfigType val;
                if (value != null && Enum.TryParse(value, out val))
                {
                    if (ResourceType != val)
                    {
                        ResourceType = val;
                    }
                }
            }
        }

        [MaxLength(128)]
        public string ResourceSubType { get; set; }

        [MaxLength(128)]
        public string Location { get; set; }

        [MaxLength(450), Index("IX_SourceUniqueId ")]
        public string SourceUniqueId { get; set; }

        [MaxLength(2048)]
        public string SourceContainer { get; set; }

        [MaxLength(2048)]
        public string SourcePath { get; set; }

        [Index("IX_PlatformConnectionId")]
        public int PlatformConnectionId { get; set; }
        [Index("IX_PlatformConnectionType")]
        public ConnectionTypeEnum PlatformConnectionType { get; set; }
        /// <summary>
        /// Follows the same parse rules as ResourceTypeString, applied to PlatformConnectionType. A
        /// bad string is dropped silently and the current value stays.
        /// </summary>
        [MaxLength(100)]
        public string PlatformConnectionTypeString { get { return this.PlatformConnectionType.ToString(); } set {  ConnectionTypeEnum val; if (value != null && Enum.TryParse(value, out val)) { if (this.PlatformConnectionType != val) { this.PlatformConnectionType = val; } } } }

        public long? DiscoveredResourceId { get; set; }
        public long? ManagedResourceId { get; set; }

        public long? MigrationPlanId { get; set; }
        [ForeignKey(nameof(MigrationPlanId))]
        public virtual MigrationPlanData MigrationPlan { get; set; }
        #endregion

        public String ConfigJson { get; set; }

        public ResourceConfigState TargetState { get; set; }
        public ResourceConfigOperationStatus OperationStatus { get; set; }
        public string Messages { get; set; }

        public byte[] ResourceData { get; set; }

        public MigrationTargetData()
        {
            this.CreatedDate = DateTime.UtcNow;
        }

        public MigrationTargetData(IDiscoveredResourceData data)
            : this()
        {
            // Runs after the parameterless constructor has stamped CreatedDate, then fills
            // matching members from the discovered resource through DataMapper.
            DataMapper.Map<IDiscoveredResourceData, MigrationTargetData>(data, this);
        }

        public bool IsManagedResource()
        {
            // Returns true whenever ManagedResourceId is set, even if DiscoveredResourceId is set
            // as well.
            return this.ManagedResourceId.HasValue;
        }
    }


    /// <summary>
    /// Unlike phases, plans and targets, sources get no CreatedDate stamp.
    /// </summary>
    [Table("MigrationSources")]
    public class MigrationSourceData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public long? DiscoveredResourceId { get; set; }
        public long? ManagedResourceId { get; set; }

        public long? MigrationPlanId { get; set; }
        [ForeignKey(nameof(MigrationPlanId))]
        public virtual MigrationPlanData MigrationPlan { get; set; }

        public byte[] ResourceData { get; set; }

        public MigrationSourceRefType SourceRefType { get; set; }

        public MigrationSourceData()
        {
            
        }

        public MigrationSourceData(IDiscoveredResourceData data)
            :this()
        {
            DataMapper.Map<IDiscoveredResourceData, MigrationSourceData>(data, this);
            // ResourceData is copied by hand after the mapping runs. The source therefore ends up
            // holding the discovered resource's raw bytes, whatever the mapper did with that
            // member.
            this.ResourceData = data.ResourceData;
        }

        public bool IsManagedResource()
        {
            return this.ManagedResourceId.HasValue;
        }
    }
}

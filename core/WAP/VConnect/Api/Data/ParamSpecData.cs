using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// Class representing parameter spec and associated meta-data for an object of a given scope.
    /// </summary>
    [Table("ParamSpec")]
    public class ParamSpecData : IParamSpecData
    {   
        /// <summary>
        /// ID for this parameter spec object 
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the parameter specification.
        /// </summary>
        [MaxLength(300)]
        public string Name
        {
            get;
            set;
        }
        
        /// <summary>
        /// String containing JSON specification of the parameters. For schema of the JSON,
        /// see <see cref="Public.Contracts.Provider.UserOperations.ParamDefJsonSchema"/> <para/>
        /// 
        /// </summary>
        public string ParamDefJson
        {
            get;
            set;
        }

        /// <summary>
        /// Scope this parameter spec object applies to.
        /// </summary>
        public SpecScopeType Scope
        {
            get;
            set;
        }
        /// <summary>
        /// ScopeString is stored independently of Scope; neither property updates the other.
        /// </summary>
        [MaxLength(50)]
        public string ScopeString
        {
            get;
            set;
        }

        /// <summary>
        /// ID of the entity in the scope of the parameter spec. For vCds:CommandCategory (scope: "Deployment"),
        /// this is the name of the command category such as "VMDeployment", "VMConfiguration". <para/>
        /// This Id is unique per scope and unrelated to <see cref="IParamSpecData.Id"/>.
        /// </summary>
        [MaxLength(50)]
        public string ScopeId
        {
            get;
            set;
        }

        /// <summary>
        /// Connection Type Hint for rendering of parameter specs in user interface 
        /// </summary>
        [MaxLength(50)]
        public string ConnectionTypeHint
        {
            get;
            set;
        }

        /// <summary>
        /// OS Type Hint for rendering of parameter specs in user interface 
        /// </summary>
        [MaxLength(50)]
        public string OsTypeHint
        {
            get;
            set;
        }

        /// <summary>
        /// VM Template Hint for rendering of parameter specs in user interface 
        /// </summary>
        [MaxLength(100)]
        public string VMTemplateHint
        {
            get;
            set;
        }

        public ParamSpecData()
        {         
        }

        /// <summary>
        /// Copies the contract's members onto this instance through the mapper.
        /// </summary>
        public ParamSpecData(IParamSpecData data) : this()
        {
            DataMapper.Map<IParamSpecData, ParamSpecData>(data, this);
        }

        /// <summary>
        /// Unlike the other constructor, this one does not chain to this(). The parameterless
        /// constructor is empty, so the behaviour is the same.
        /// </summary>
        public ParamSpecData(ParamSpecIn paramSpecIn) 
        {
            DataMapper.Map<ParamSpecIn, ParamSpecData>(paramSpecIn, this);
        }

    }
}

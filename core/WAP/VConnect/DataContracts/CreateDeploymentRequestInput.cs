/*
 * Carries the input for creating a deployment request, including custom parameters, an estimated
 * cost held as text, an optional definition id and VM definitions, and can be filled from a JSON
 * string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class CreateDeploymentRequestInput
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ResourceGroupName { get; set; }
        public List<SelbeLix.WAP.Common.ParamVal> CustomParameters { get; set; }

        public string EstimatedTotalCost { get; set; }

        public long? RequestDefinitionId { get; set; }

        public List<VirtualMachineDefIn> VMDefs { get; set; }

        public CreateDeploymentRequestInput() { }

        public CreateDeploymentRequestInput(string inputJson) : this()
        {
            // Deserializes into a separate instance and copies its values onto this one through
            // DataMapper, because a constructor cannot replace this.
            DataMapper.Map(JsonConvert.DeserializeObject<CreateDeploymentRequestInput>(inputJson), this);
        }
    }
}

/*
 * Returns a list of CommandDetails, each holding a command's name, numeric id and type string; the
 * constructor creates the list, so it is empty rather than null by default.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class EntitityCommandsOut
    {
        public List<CommandDetails> EntityCommands { get; set; }

        public EntitityCommandsOut()
        {
            EntityCommands = new List<CommandDetails>();
        }
    }

    public class CommandDetails
    {
        public string CommandName { get; set; }

        public int CommandId { get; set; }

        public string CommandType { get; set; }
    }
}

/*
 * Form carrying only a machine_id, for registration by machine.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class RegisterWithMachineIdRequest
    {
        [JsonProperty("machine_id")]
        public string MachineId { get; set; }
    }
}

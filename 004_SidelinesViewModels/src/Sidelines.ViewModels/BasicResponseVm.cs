/*
 * Serves as the common base of the response types, holding the result code, message and
 * maintenance info under "x", "y" and "z"; subclasses must not reuse these keys.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class BasicResponseVm
    {
        [JsonProperty("x")]
        public int ResultCode { get; set; }

        [JsonProperty("y")]
        public string Message { get; set; }

        [JsonProperty("z")]
        public MaintenanceInfoVm MaintenanceInfo { get; set; }
    }
}

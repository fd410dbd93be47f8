/*
 * Maps a key and value pair to the JSON names key and value.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{
    public class FiscalDataRow
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}

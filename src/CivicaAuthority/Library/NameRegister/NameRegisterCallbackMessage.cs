/*
 * Models the JSON callback returned after a name register web-form selection; JSON names match the
 * property names, and Status stays null when absent.
 */
using System;

namespace PriraTor.Connectors.CivicaAuthority.Library.NameRegister
{
    [Serializable]
    public class NameRegisterCallbackMessage
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "TerminalNumber")]
        public string TerminalNumber { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "Status")]
        public bool? Status { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "RecordId")]
        public string RecordId { get; set; }
    }
}

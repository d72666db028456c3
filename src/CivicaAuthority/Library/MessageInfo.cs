/*
 * Pairs a log message with its level, marked for data-contract serialisation.
 */
using System.Runtime.Serialization;

namespace PriraTor.Connectors.CivicaAuthority.Library
{
    [DataContract]
    public struct MessageInfo
    {
        [DataMember]
        public string LogMessage { get; set; }

        [DataMember]
        public LogLevels LogLevel { get; set; }
    }
}

/*
 * Holds two settings, a connection type and an SDK bitness, as plain read-write properties with no
 * checks.
 */
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Common.ActionDefinition;


namespace PriraTor.Connectors.CivicaAuthority.Library
{
    /// <summary>
    /// Generic configuration holder
    /// </summary>
    public class AuthDrixConfiguration
    {
        public ConnectionType ConnectionType { get; set; }

        public SdkBitness SdkBitness { get; set; }
    }
}

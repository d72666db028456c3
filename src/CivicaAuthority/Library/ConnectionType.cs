namespace PriraTor.Connectors.CivicaAuthority.Library
{
    /// <summary>
    /// Defines options for ConnectionType.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// "6.05 PROD-NT 1.2 IIS Production" ActiveX
        /// </summary>
        ActiveX_605 = 0,
        /// <summary>
        /// SDK
        /// </summary>
        DotNet_610 = 1,
    }
}

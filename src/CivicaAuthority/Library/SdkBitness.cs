/*
 * Names the two SDK bitness choices, with fixed values 0 and 1.
 */
namespace PriraTor.Connectors.CivicaAuthority.Library
{
    public enum SdkBitness { Force32Bit = 0, Force64Bit = 1 };
}

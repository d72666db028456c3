using System;

namespace PriraTor.Connectors.CivicaAuthority.Library.Extensions
{
    internal static class IAuthorityClientExtensions
    {
        /// <summary>
        /// Return the client version or a default zero.zero
        /// </summary>
        /// <param name="authority"></param>
        /// <returns></returns>
        public static Version GetClientVersionOrDefault(this IAuthorityClient authority)
        {
            try
            {
                // Parsing fails on null or on a non-numeric version string and falls back to 0.0.
                return new Version(authority.ClientVersion);
            }
            catch
            {
                // if there's an error return 0.0 since we don't know
                return new Version(0, 0);
            }
        }

        /// <summary>
        /// Civica changed the behaviour of NR in 7.1, should we use web form?
        /// </summary>
        /// <param name="authority"></param>
        /// <returns></returns>
        public static bool NameRegisterUsesWebForm(this IAuthorityClient authority)
        {
            // An unknown version (0.0) always selects the legacy module, not the web form.
            var version = authority.GetClientVersionOrDefault();

            // Everything 8+ uses the web form
            if (version.Major > 7)
            {
                return true;
            }

            // 7.1 and later uses the web form
            if (version.Major == 7 && version.Minor >= 1)
            {
                return true;
            }

            return false;
        }
    }
}

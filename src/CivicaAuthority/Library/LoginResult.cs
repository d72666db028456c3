/*
 * Holds a login outcome: success with a token, or failure with its error list.
 */
using System.Collections.Generic;

namespace PriraTor.Connectors.CivicaAuthority.Library
{
    internal class LoginResult
    {
        public bool Success { get; set; }
        public AuthorisationToken Token { get; set; }
        public List<string> Errors { get; set; }
    }
}

/*
 * Carries a user's sign-in state and credentials: Authenticated is fixed by the constructor, while
 * the tokens, user id and ClaimsPrincipal can only be filled in by code within this assembly.
 */
using System.Security.Claims;

namespace ElneRa.Core.Models
{
    public class Identity
    {
        private bool _authenticated;

        public Identity(bool authenticated)
        {
            Authenticated = authenticated;
        }

        public bool Authenticated
        {
            get => _authenticated;
            private set => _authenticated = value;
        }

        public string IdentityToken { get; internal set; }

        public string AccessToken { get; internal set; }

        public string UserId { get; internal set; }

        public ClaimsPrincipal User { get; internal set; }
    }
}

// Stand-in for the sign-in service's access-token provider: the token is the value of the
// environment variable ACE_ACCESS_TOKEN (empty when unset). The Dialog Manager server stand-in
// does not judge tokens.
using System;

namespace Ixdalin.Ace.SignIn
{
    public interface IAccessTokenProvider
    {
        string GetAccessToken();
    }

    public class AccessTokenProvider : IAccessTokenProvider
    {
        public string GetAccessToken() => Environment.GetEnvironmentVariable("ACE_ACCESS_TOKEN") ?? string.Empty;
    }
}

/*
 * Carries a caller-supplied access token as the parameter of the fixed Bearer scheme for an
 * Authorization header.
 */
namespace Allabex.Configuration.Share.Authentications;

/// <summary>
/// Bearer token authentication.
/// </summary>
public class BearerAuthentication : IAuthenticationData
{
    public BearerAuthentication(string accessToken)
    {
        Parameter = accessToken;
    }

    public string Scheme => "Bearer";

    public string Parameter { get; }
}

namespace Allabex.Configuration.Share.Authentications;

/// <summary>
/// Data of the Authorization header: scheme and parameter.
/// </summary>
public interface IAuthenticationData
{
    string Scheme { get; }

    string Parameter { get; }
}

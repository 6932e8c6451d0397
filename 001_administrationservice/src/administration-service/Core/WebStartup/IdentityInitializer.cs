/*
 * Registers the core ASP.NET Core Identity services for the built-in user type, without adding
 * stores, roles or cookie sign-in.
 */
using Microsoft.AspNetCore.Identity;

namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Службы ASP.NET Core Identity
/// </summary>
public class IdentityInitializer
{
    public IdentityInitializer(IConfiguration configuration)
    {
    }

    public void AddIdentity(IServiceCollection services)
    {
        services.AddIdentityCore<IdentityUser>();
    }
}

/*
 * Registers JWT bearer as the default authentication scheme, with issuer, audience and signing key
 * taken from the Jwt section, then adds authorization services.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Аутентификация JWT по секции "Jwt" настроек и авторизация
/// </summary>
public class AuthInitializer
{
    private readonly IConfiguration _configuration;

    public AuthInitializer(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public void AddAuthenticationAndAuthorization(IServiceCollection services)
    {
        var jwt = _configuration.GetSection("Jwt");
        // The section values are read inside the options callback, so a missing Key throws only
        // when the bearer options are first built, not during this registration.
        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
            .AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidIssuer = jwt["Issuer"],
                ValidAudience = jwt["Audience"],
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]!))
            });
        services.AddAuthorization();
    }
}

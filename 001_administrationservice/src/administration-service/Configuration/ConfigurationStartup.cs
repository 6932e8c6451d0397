/*
 * Binds the configuration service settings to options and registers a typed HTTP client for the
 * configuration API, reading its base address and timeout from those options each time a client is
 * created.
 */
using Allabex.Configuration.Client;
using Allabex.Configuration.Client.Configuration;
using Allabex.Configuration.Client.Interfaces;
using Microsoft.Extensions.Options;

namespace Allabex.AdministrationService.Configuration;

/// <summary>
/// Клиент сервиса конфигураций
/// </summary>
public static class ConfigurationStartup
{
    public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<ConfigurationServiceSettings>(configuration.GetSection(ConfigurationServiceSettings.NAME));
        services.AddHttpClient<IConfigurationApiClient, ConfigurationApiClient>((provider, client) =>
        {
            var settings = provider.GetRequiredService<IOptions<ConfigurationServiceSettings>>().Value;
            // A missing or relative Url makes this constructor throw when the client is first
            // resolved.
            client.BaseAddress = new Uri(settings.Url);
            client.Timeout = TimeSpan.FromSeconds(settings.Timeout);
        });
    }
}

using Allabex.Configuration.Client;
using Allabex.Configuration.Client.Configuration;
using Allabex.Configuration.Client.Interfaces;

namespace Allabex.AdministrationService.Configuration;

/// <summary>
/// Клиент сервиса конфигураций
/// </summary>
public static class ConfigurationStartup
{
    public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection(ConfigurationServiceSettings.NAME);
        services.Configure<ConfigurationServiceSettings>(section);
        services.AddHttpClient<IConfigurationApiClient, ConfigurationApiClient>(client =>
        {
            var settings = section.Get<ConfigurationServiceSettings>()!;
            client.BaseAddress = new Uri(settings.Url);
            client.Timeout = TimeSpan.FromSeconds(settings.Timeout);
        });
    }
}

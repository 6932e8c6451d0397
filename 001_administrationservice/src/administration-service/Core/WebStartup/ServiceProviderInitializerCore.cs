/*
 * Registers MVC controllers and switches their JSON input and output to Newtonsoft.Json, so
 * binding and responses follow the Newtonsoft attributes on the models.
 */
namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Контроллеры с Newtonsoft.Json (сериализатор [JsonConverter] моделей)
/// </summary>
public class ServiceProviderInitializerCore
{
    private readonly IServiceCollection _services;

    public ServiceProviderInitializerCore(IConfiguration configuration, IServiceCollection services)
    {
        _services = services;
    }

    public void ConfigureServices()
    {
        _services.AddControllers().AddNewtonsoftJson();
    }
}

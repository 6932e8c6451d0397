namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Запуск как служба Windows или systemd; при обычном запуске ничего не меняет
/// </summary>
public class HostServiceInitializerCore
{
    private readonly IServiceCollection _services;

    public HostServiceInitializerCore(IServiceCollection services)
    {
        _services = services;
    }

    public void Init()
    {
        _services.AddWindowsService();
        _services.AddSystemd();
    }
}

namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Настройки из appsettings.json каталога программы (запуск из любого рабочего каталога), командная строка последней
/// </summary>
public class PathConfigInitializerCore
{
    private readonly WebApplicationBuilder _builder;

    public PathConfigInitializerCore(WebApplicationBuilder builder)
    {
        _builder = builder;
    }

    public void Init(string[] args)
    {
        _builder.Configuration
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: false)
            .AddCommandLine(args);
    }
}

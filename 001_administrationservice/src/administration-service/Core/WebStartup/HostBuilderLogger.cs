/*
 * Adds Serilog to the held host builder when Init runs, taking the logger settings from the
 * application configuration as the host builds.
 */
using Serilog;

namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Логирование Serilog по секции "Serilog" настроек
/// </summary>
public class HostBuilderLogger
{
    private readonly IHostBuilder _host;

    public HostBuilderLogger(IHostBuilder host)
    {
        _host = host;
    }

    public void Init()
    {
        _host.UseSerilog((context, configuration) => configuration.ReadFrom.Configuration(context.Configuration));
    }
}

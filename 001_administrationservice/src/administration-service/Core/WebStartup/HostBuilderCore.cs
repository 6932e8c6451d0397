/*
 * Creates the web application builder and makes its host build the service provider with Autofac,
 * so Autofac registrations work beside the built-in collection.
 */
using Autofac.Extensions.DependencyInjection;

namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Создание построителя веб-приложения с контейнером Autofac
/// </summary>
public static class HostBuilderCore
{
    public static WebApplicationBuilder CreateBuilderCore(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        return builder;
    }
}

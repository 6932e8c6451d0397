using System;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Allabex.AdministrationService.Configuration;
using Allabex.AdministrationService.Core.WebStartup;
using Allabex.AdministrationService.TaskScheduler;
using Microsoft.AspNetCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Renci.SshNet;
using Serilog;

namespace administration_service;

public class Program
{
    public static int Main(string[] args)
    {
        var builder = HostBuilderCore.CreateBuilderCore(args);
        var configuration = builder.Configuration;

        new PathConfigInitializerCore(builder).Init(args);

        new HostBuilderLogger(builder.Host).Init();

        // The lambda runs later, when the host builds its Autofac container, and reads the
        // configuration captured above.
        builder.Host.ConfigureContainer<ContainerBuilder>(containerBuilder =>
            new ModuleRegistrationsCore(configuration, containerBuilder).Init());

        var services = builder.Services;

        new HostServiceInitializerCore(services).Init();

        // Every service registration has to happen before Build, because the service collection
        // cannot be changed after the app is built.
        new ServiceProviderInitializerCore(configuration, services).ConfigureServices();
        ConfigurationStartup.ConfigureServices(services, configuration);
        TaskSchedulerStartup.ConfigureServices(services, configuration);

        new IdentityInitializer(configuration).AddIdentity(services);

        new AuthInitializer(configuration).AddAuthenticationAndAuthorization(services);

        var app = builder.Build();

        new WebAppBuilder(app, configuration).Init();

        var loggerFactory = app.Services.GetService<ILoggerFactory>();
        // A missing ILoggerFactory throws here, outside the try block, so that failure leaves Main
        // without the critical log entry or the exit code of 1.
        var logger = (loggerFactory ?? throw new InvalidOperationException()).CreateLogger<Program>();
        // SSH.NET's own logging goes to the same logger factory as the app.
        SshNetLoggingConfiguration.InitializeLogging(loggerFactory);

        try
        {
            logger?.LogInformation($@" *** Starting web host {DateTime.Now:dd.MM.yyyy hh:mm:ss t z} *** ");
            // Run blocks until the host shuts down, so 0 is returned only after a normal stop.
            app.Run();
            return 0;
        }
        catch (Exception ex)
        {
            logger?.LogCritical(ex, "Host terminated unexpectedly");
            return 1;
        }
        finally
        {
            // Runs on both exit paths, so buffered Serilog events are written before the process
            // ends.
            Log.CloseAndFlush();
        }
    }
}

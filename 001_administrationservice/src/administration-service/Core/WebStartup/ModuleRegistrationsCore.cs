/*
 * Adds registrations to the Autofac container builder passed in; Init maps the rule factory
 * interface to one shared instance, so every consumer receives the same factory.
 */
using Allabex.AdministrationService.Orchestration.Factory;
using Autofac;

namespace Allabex.AdministrationService.Core.WebStartup;

/// <summary>
/// Регистрации модулей в контейнере Autofac
/// </summary>
public class ModuleRegistrationsCore
{
    private readonly ContainerBuilder _containerBuilder;

    public ModuleRegistrationsCore(IConfiguration configuration, ContainerBuilder containerBuilder)
    {
        _containerBuilder = containerBuilder;
    }

    public void Init()
    {
        _containerBuilder.RegisterType<OrchestrationRuleFactory>().As<IOrchestrationRuleFactory>().SingleInstance();
    }
}

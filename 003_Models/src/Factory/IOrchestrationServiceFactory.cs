/*
 * Contract that maps a rule type to the orchestrator executing it, returned as the untyped
 * interface so any rule object can be passed.
 */
using Allabex.AdministrationService.Orchestration.Interfaces;
using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Factory;

/// <summary>
/// Фабрика сервисов оркестрации (ServiceOrchestrator)
/// </summary>
public interface IOrchestrationServiceFactory
{
    IServiceOrchestrator GetOrchestrator(Models.Enum.OrchestrationRuleType ruleType);
}

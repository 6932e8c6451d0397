/*
 * Resolves the orchestrator for a rule type from a fixed table built once at construction from
 * three injected typed orchestrators. Each one is stored as the untyped interface, so callers
 * receive an object whose ExecuteAsync(OrchestrationRule) casts the rule back to the expected
 * subclass.
 */
using Allabex.AdministrationService.Orchestration.Interfaces;
using Allabex.AdministrationService.Orchestration.Models;
using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Factory;

/// <summary>
/// Реализация фабрики сервисов оркестрации
/// </summary>
public class OrchestrationServiceFactory : IOrchestrationServiceFactory
{
    private readonly IReadOnlyDictionary<OrchestrationRuleType, IServiceOrchestrator> _orchestrators;

    public OrchestrationServiceFactory(
        IServiceOrchestrator<SqlCacheRestart> sqlCacheRestart,
        IServiceOrchestrator<SessionStorageRestart> sessionStorageRestart,
        IServiceOrchestrator<ApplicationRestartSsh> applicationRestartSsh)
    {
        // Each entry pairs a rule type with the orchestrator for the subclass the JSON converter
        // creates for that type; a null argument throws ArgumentNullException before the field is
        // assigned.
        _orchestrators = new Dictionary<OrchestrationRuleType, IServiceOrchestrator>
        {
            { OrchestrationRuleType.SqlCacheAutoRecovery, sqlCacheRestart ?? throw new ArgumentNullException(nameof(sqlCacheRestart)) },
            { OrchestrationRuleType.SessionProtectionShutdown, sessionStorageRestart ?? throw new ArgumentNullException(nameof(sessionStorageRestart)) },
            { OrchestrationRuleType.ApplicationAutoRecovery, applicationRestartSsh ?? throw new ArgumentNullException(nameof(applicationRestartSsh)) }
        };
    }
    
    public IServiceOrchestrator GetOrchestrator(OrchestrationRuleType ruleType)
    {
        // This is reachable only for values outside the three mapped ones, e.g.
        // (OrchestrationRuleType)5.
        if (!_orchestrators.TryGetValue(ruleType, out var orchestrator))
        {
            throw new NotSupportedException($"No orchestrator registered for rule type: {ruleType}");
        }

        return orchestrator;
    }
}

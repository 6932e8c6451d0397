/*
 * Two orchestrator contracts: an untyped one taking any rule, and a generic one whose default
 * interface method narrows the rule to T and forwards to the typed overload, so implementers write
 * only the typed method.
 */
using Allabex.AdministrationService.Orchestration.Models;

namespace Allabex.AdministrationService.Orchestration.Interfaces;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Базовый интерфейс для оркестраторов
/// </summary>
public interface IServiceOrchestrator
{
    Task<OperationResult> ExecuteAsync(OrchestrationRule rule, CancellationToken cancellationToken = default);
}

/// <summary>
/// Интерфейс для оркестраторов
/// </summary>
public interface IServiceOrchestrator<in T>: IServiceOrchestrator where T : OrchestrationRule
{
    Task<OperationResult> ExecuteAsync(T options, CancellationToken cancellationToken = default);
    
    Task<OperationResult> IServiceOrchestrator.ExecuteAsync(OrchestrationRule rule, CancellationToken cancellationToken)
    {
        // A rule of another subclass throws ArgumentException naming expected and actual types,
        // e.g. a SessionStorageRestart passed to the SqlCacheRestart orchestrator.
        if (rule is not T typedOptions)
        {
            throw new ArgumentException($"Expected rule of type {typeof(T).Name}, but got {rule.GetType().Name}", nameof(rule));
        }
        
        return ExecuteAsync(typedOptions, cancellationToken);
    }
}

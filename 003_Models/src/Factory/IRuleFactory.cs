using Allabex.AdministrationService.Orchestration.Models;
using Allabex.AdministrationService.Orchestration.Models.Enum;


namespace Allabex.AdministrationService.Orchestration.Factory;

/// <summary>
/// Фабрика правил оркестрации для управления компонентами системы
/// </summary>
public interface IOrchestrationRuleFactory
{
    /// <summary>
    /// Получить список доступных типов правил для указанного приложения
    /// </summary>
    List<RuleType> GetAvailableRuleTypes(string applicationType);

    /// <summary>
    /// Валидация запроса правила
    /// </summary>
    ValidationResult ValidateRequest(OrchestrationRuleType ruleType, OrchestrationRule request);

    /// <summary>
    /// Получить схему входных параметров для типа правила
    /// </summary>
    RuleSchema GetSchema(OrchestrationRuleType ruleType);
}

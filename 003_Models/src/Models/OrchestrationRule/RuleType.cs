using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Информация о типе правила оркестрации
/// </summary>
public class RuleType
{
    /// <summary>
    /// Отображаемое название типа правила
    /// </summary>
    public string Text { get; set; }
 
    /// <summary>
    /// Значение типа правила оркестрации
    /// </summary>
    public OrchestrationRuleType Value { get; set; }
}

/*
 * Ties a rule type to its name, description and input field list; strings and list start empty
 * rather than null.
 */
using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Схема входных параметров типа правила
/// </summary>
public class RuleSchema
{
    public OrchestrationRuleType Type { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public List<FieldSchema> Fields { get; set; } = [];
}

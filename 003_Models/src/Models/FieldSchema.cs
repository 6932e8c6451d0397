/*
 * One input field of a rule schema; Name and Label start as empty strings, while Placeholder and
 * DefaultValue stay null unless set.
 */
using Allabex.AdministrationService.Orchestration.Models.Enum;

namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Описание поля схемы правила
/// </summary>
public class FieldSchema
{
    public string Name { get; set; } = string.Empty;
    public FieldType Type { get; set; }
    public bool IsRequired { get; set; }
    public string Label { get; set; } = string.Empty;
    public string? Placeholder { get; set; }
    public string? DefaultValue { get; set; }
}

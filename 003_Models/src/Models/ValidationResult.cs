namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Результат валидации запроса правила
/// </summary>
public class ValidationResult
{
    public bool IsValid { get; set; }

    public List<string> Errors { get; set; } = [];
}

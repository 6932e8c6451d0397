namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Результат выполнения оркестратором правила
/// </summary>
public class OperationResult
{
    public bool Success { get; set; }

    public string? Message { get; set; }
}

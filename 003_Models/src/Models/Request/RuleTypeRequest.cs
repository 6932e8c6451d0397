namespace Allabex.AdministrationService.Orchestration.Models.Request;

/// <summary>
/// Запрос информации о типе правила
/// </summary>
public class RuleTypeRequest
{
    /// <summary>
    /// Тип приложения (wBKS/sBKS)
    /// </summary>
    public string AppType { get; set; }
}

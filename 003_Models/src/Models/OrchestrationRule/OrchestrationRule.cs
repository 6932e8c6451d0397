using Allabex.AdministrationService.Orchestration.JsonConverters;
using Allabex.AdministrationService.Orchestration.Models.Enum;
using Newtonsoft.Json;

namespace Allabex.AdministrationService.Orchestration.Models;

/// <summary>
/// Базовый класс запроса правила оркестрации
/// </summary>
[JsonConverter(typeof(OrchestrationRuleRequestConverter))]
public abstract class OrchestrationRule
{
    /// <summary>
    /// Each subclass supplies a fixed, read-only display name.
    /// </summary>
    public abstract string Name { get; }
    public string? Url { get; set; } // ip+порт
    public int CheckIntervalSeconds { get; set; } = 300; // Интервал проверки в секундах (по умолчанию 5 минут)
    public int TimeoutSeconds { get; set; } = 30; // Таймаут на действия

    /// <summary>
    /// Идентификатор подключения к Orchestration
    /// </summary>
    public Guid ConnectionId { get; set; }

    /// <summary>
    /// Тип правила оркестрации
    /// </summary>
    public OrchestrationRuleType Type { get; set; }
    
    /// <summary>
    /// These application fields are shared by every rule type and optional; ValidateRequest reads
    /// none of them.
    /// </summary>
    public string? AppName { get; set; }
    public string? AppType { get; set; }
    public string? AppVersion { get; set; }
    public string? AppPort { get; set; }
    public string? AppStartCommand { get; set; }
    public string? AppStopCommand { get; set; }
    
    /// <summary>
    /// Protected init means only derived constructors or initializers set it, so each rule type
    /// keeps its own fixed text.
    /// </summary>
    public string Description { get; protected init; }
}
